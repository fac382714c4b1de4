/*
 * Kills or destroys an object once it leaves the play area, and spawns an exit effect where it
 * left. Each sim tick checks, in order: falling below the water line, falling below the camera on
 * space levels, rising above the top blast zone, and leaving the side blast zones. Only the first
 * matching case runs. selfDestruct then picks how the object dies depending on its layer and on
 * which player or ability components it has.
 */
using UnityEngine;
using BoplFixedMath;

public class DestroyIfOutsideSceneBounds : MonoUpdatable
{
	public bool DestroyIfTooFarY = true;

	public bool DestroyIfTooFarX;

	public bool DoNotDestroyUp;

	public GameObject XEffect;

	public GameObject UpEffect;

	public GameObject DownEffect;

	public bool UsePlayerMaterialForXEffect;

	public bool UsePlayerMaterialForUpEffect;

	public bool UsePlayerMaterialForDownEffect;

	private FixTransform fixTrans;

	public override void Init()
	{
	}

	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		fixTrans = GetComponent<FixTransform>();
	}

	/// <summary>
	/// The flag is passed in per effect, and the parameter hides the field of the same name. The
	/// effect only takes the player's material when this object has a player id and the effect has
	/// a SpriteRenderer.
	/// </summary>
	private void ColorIfPlayerObject(bool UsePlayerMaterialForXEffect, ref GameObject inst)
	{
		if (UsePlayerMaterialForXEffect)
		{
			IPlayerIdHolder playerIdHolder = GetComponent<IPlayerIdHolder>();
			if (playerIdHolder != null)
			{
				SpriteRenderer spriteRenderer = inst.GetComponent<SpriteRenderer>();
				if (spriteRenderer != null)
				{
					spriteRenderer.material = playerIdHolder.GetPlayerMaterial();
				}
			}
		}
	}

    public override void UpdateSim(Fix simDeltaTime)
	{
		if (!Constants.isSpaceLevel && DestroyIfTooFarY && fixTrans.position.y < SceneBounds.WaterHeight)
		{
			if (DownEffect != null)
			{
				Vec2 position = fixTrans.position + DownEffect.GetComponent<FixTransform>().position;
				// The splash sits on the water surface, lowered by 1.47 per unit of this object's
				// scale; the splash is also scaled by that same factor.
				position.y = SceneBounds.WaterHeight - (Fix)1.47f * fixTrans.Scale;
				GameObject splash = FixTransform.InstantiateFixed(DownEffect, position);
				splash.transform.localScale *= (float)fixTrans.Scale;
				ColorIfPlayerObject(UsePlayerMaterialForDownEffect, ref splash);
			}
			selfDestruct();
		}
		else if (Constants.isSpaceLevel && DestroyIfTooFarY && fixTrans.position.y < SceneBounds.Camera_YMin)
		{
			if (UpEffect != null)
			{
				Vec2 bottomPosition = fixTrans.position + UpEffect.GetComponent<FixTransform>().position;
				bottomPosition.y = SceneBounds.Camera_YMin;
				GameObject inst = FixTransform.InstantiateFixed(UpEffect, bottomPosition);
				ColorIfPlayerObject(UsePlayerMaterialForUpEffect, ref inst);
			}
			selfDestruct();
		}
		else if (!DoNotDestroyUp && DestroyIfTooFarY && fixTrans.position.y > SceneBounds.BlastZone_YMax)
		{
			if (UpEffect != null)
			{
				Vec2 topPosition = fixTrans.position + UpEffect.GetComponent<FixTransform>().position;
				topPosition.y = SceneBounds.BlastZone_YMax;
				GameObject topInst = FixTransform.InstantiateFixed(UpEffect, topPosition);
				ColorIfPlayerObject(UsePlayerMaterialForUpEffect, ref topInst);
			}
			selfDestruct();
		}
		else if (DestroyIfTooFarX && (fixTrans.position.x < SceneBounds.BlastZone_XMin || fixTrans.position.x > SceneBounds.BlastZone_XMax))
		{
			if (XEffect != null)
			{
				Vec2 sidePosition = fixTrans.position;
				// The side effect is clamped to whichever side edge was crossed, then shifted by
				// the prefab's own offset.
				if (fixTrans.position.x < SceneBounds.BlastZone_XMin)
				{
					sidePosition.x = SceneBounds.BlastZone_XMin;
				}
				else
				{
					sidePosition.x = SceneBounds.BlastZone_XMax;
				}
				sidePosition += XEffect.GetComponent<FixTransform>().position;
				GameObject sideInst = FixTransform.InstantiateFixed(XEffect, sidePosition);
				ColorIfPlayerObject(UsePlayerMaterialForXEffect, ref sideInst);
			}
			selfDestruct();
		}
	}

	private void selfDestruct()
	{
		// Projectiles and items are simply removed, with no kill handling.
		if (LayerMask.NameToLayer("Projectile") == base.gameObject.layer || LayerMask.NameToLayer("item") == base.gameObject.layer)
		{
			Updater.DestroyFix(base.gameObject);
			return;
		}
		IPlayerIdHolder playerIdHolder = GetComponent<IPlayerIdHolder>();
		if (playerIdHolder != null)
		{
			IAbilityComponent abilityComponent = GetComponent<IAbilityComponent>();
			if (abilityComponent != null)
			{
				AbilityExitInfo abilityExitInfo = default(AbilityExitInfo);
				abilityExitInfo.position = fixTrans.position;
				abilityExitInfo.isDead = true;
				abilityExitInfo.killerId = Constants.ENVIRONMENTAL_PLAYER_ID;
				// An active ability form is exited as a death credited to the environment. It
				// returns here without destroying, leaving cleanup to that ability.
				abilityComponent.ExitAbility(abilityExitInfo);
				return;
			}
			else
			{
				int playerId = playerIdHolder.GetPlayerId();
				Player player = PlayerHandler.Get().GetPlayer(playerId);
				PlayerCollision playerCollision = GetComponent<PlayerCollision>();
				if (playerCollision != null)
				{
					// When a PlayerCollision is present it does the kill, and this object is not
					// destroyed here.
					playerCollision.killPlayer(Constants.ENVIRONMENTAL_PLAYER_ID, false, true, CauseOfDeath.Accident);
					return;
				}
				else if (player != null)
				{
					player.Kill(Constants.ENVIRONMENTAL_PLAYER_ID, Updater.SimulationTicks, CauseOfDeath.Accident);
				}
			}
		}
		Updater.DestroyFix(base.gameObject);
	}

	private void OnDrawGizmosSelected()
	{
		// In the editor, outlines the blast zone, with its bottom edge at the water height.
		Vector3 topLeft = new Vector2((float)SceneBounds.BlastZone_XMin, (float)SceneBounds.BlastZone_YMax);
		Vector3 topRight = new Vector2((float)SceneBounds.BlastZone_XMax, (float)SceneBounds.BlastZone_YMax);
		Vector3 bottomLeft = new Vector2((float)SceneBounds.BlastZone_XMin, (float)SceneBounds.WaterHeight);
		Vector3 bottomRight = new Vector2((float)SceneBounds.BlastZone_XMax, (float)SceneBounds.WaterHeight);
		Gizmos.DrawLine(topLeft, bottomLeft);
		Gizmos.DrawLine(bottomLeft, bottomRight);
		Gizmos.DrawLine(bottomRight, topRight);
		Gizmos.DrawLine(topRight, topLeft);
	}
}
