using UnityEngine;
using BoplFixedMath;

/// <summary>
/// Destroys its object once it leaves the arena, spawns an optional exit effect at the boundary,
/// and kills players through the usual death paths.
/// </summary>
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

	private void ColorIfPlayerObject(bool UsePlayerMaterialForXEffect, ref GameObject inst)
	{
		if (UsePlayerMaterialForXEffect)
		{
			IPlayerIdHolder component = GetComponent<IPlayerIdHolder>();
			if (component != null)
			{
				SpriteRenderer component2 = inst.GetComponent<SpriteRenderer>();
				if (component2 != null)
				{
					component2.material = component.GetPlayerMaterial();
				}
			}
		}
	}

    public override void UpdateSim(Fix simDeltaTime)
	{
		// The checks go in order: water on normal levels, camera bottom on space levels, top blast
		// zone, then the sides. Only the first one that matches runs each tick.
		if (!Constants.isSpaceLevel && DestroyIfTooFarY && fixTrans.position.y < SceneBounds.WaterHeight)
		{
			if (DownEffect != null)
			{
				Vec2 position = fixTrans.position + DownEffect.GetComponent<FixTransform>().position;
				// The splash is set just below the water line and scaled with the object, so a
				// scale of 2 puts it 2.94 under the water.
				position.y = SceneBounds.WaterHeight - (Fix)1.47f * fixTrans.Scale;
				GameObject gameObject = FixTransform.InstantiateFixed(DownEffect, position);
				gameObject.transform.localScale *= (float)fixTrans.Scale;
				ColorIfPlayerObject(UsePlayerMaterialForDownEffect, ref gameObject);
			}
			selfDestruct();
		}
		else if (Constants.isSpaceLevel && DestroyIfTooFarY && fixTrans.position.y < SceneBounds.Camera_YMin)
		{
			if (UpEffect != null)
			{
				Vec2 position2 = fixTrans.position + UpEffect.GetComponent<FixTransform>().position;
				position2.y = SceneBounds.Camera_YMin;
				GameObject inst = FixTransform.InstantiateFixed(UpEffect, position2);
				ColorIfPlayerObject(UsePlayerMaterialForUpEffect, ref inst);
			}
			selfDestruct();
		}
		else if (!DoNotDestroyUp && DestroyIfTooFarY && fixTrans.position.y > SceneBounds.BlastZone_YMax)
		{
			if (UpEffect != null)
			{
				Vec2 position3 = fixTrans.position + UpEffect.GetComponent<FixTransform>().position;
				position3.y = SceneBounds.BlastZone_YMax;
				GameObject inst2 = FixTransform.InstantiateFixed(UpEffect, position3);
				ColorIfPlayerObject(UsePlayerMaterialForUpEffect, ref inst2);
			}
			selfDestruct();
		}
		else if (DestroyIfTooFarX && (fixTrans.position.x < SceneBounds.BlastZone_XMin || fixTrans.position.x > SceneBounds.BlastZone_XMax))
		{
			if (XEffect != null)
			{
				Vec2 vec = fixTrans.position;
				if (fixTrans.position.x < SceneBounds.BlastZone_XMin)
				{
					vec.x = SceneBounds.BlastZone_XMin;
				}
				else
				{
					vec.x = SceneBounds.BlastZone_XMax;
				}
				// The prefab's FixTransform position is an offset added to the clamped edge point.
				vec += XEffect.GetComponent<FixTransform>().position;
				GameObject inst3 = FixTransform.InstantiateFixed(XEffect, vec);
				ColorIfPlayerObject(UsePlayerMaterialForXEffect, ref inst3);
			}
			selfDestruct();
		}
	}

	private void selfDestruct()
	{
		// Projectiles and items are removed right away with no death handling.
		if (LayerMask.NameToLayer("Projectile") == base.gameObject.layer || LayerMask.NameToLayer("item") == base.gameObject.layer)
		{
			Updater.DestroyFix(base.gameObject);
			return;
		}
		IPlayerIdHolder component = GetComponent<IPlayerIdHolder>();
		if (component != null)
		{
			IAbilityComponent component2 = GetComponent<IAbilityComponent>();
			if (component2 != null)
			{
				AbilityExitInfo abilityExitInfo = default(AbilityExitInfo);
				abilityExitInfo.position = fixTrans.position;
				abilityExitInfo.isDead = true;
				abilityExitInfo.killerId = Constants.ENVIRONMENTAL_PLAYER_ID;
				component2.ExitAbility(abilityExitInfo);
				return;
			}
			else
			{
				int playerId = component.GetPlayerId();
				Player player = PlayerHandler.Get().GetPlayer(playerId);
				PlayerCollision component3 = GetComponent<PlayerCollision>();
				if (component3 != null)
				{
					// PlayerCollision handles the kill and the object, so this returns before
					// DestroyFix.
					component3.killPlayer(Constants.ENVIRONMENTAL_PLAYER_ID, false, true, CauseOfDeath.Accident);
					return;
				}
				else if (player != null)
				{
					// If there is no PlayerCollision, the player is recorded as dead and then the
					// object is destroyed below.
					player.Kill(Constants.ENVIRONMENTAL_PLAYER_ID, Updater.SimulationTicks, CauseOfDeath.Accident);
				}
			}
		}
		Updater.DestroyFix(base.gameObject);
	}

	private void OnDrawGizmosSelected()
	{
		Vector3 vector = new Vector2((float)SceneBounds.BlastZone_XMin, (float)SceneBounds.BlastZone_YMax);
		Vector3 vector2 = new Vector2((float)SceneBounds.BlastZone_XMax, (float)SceneBounds.BlastZone_YMax);
		Vector3 pointB = new Vector2((float)SceneBounds.BlastZone_XMin, (float)SceneBounds.WaterHeight);
		Vector3 pointB2 = new Vector2((float)SceneBounds.BlastZone_XMax, (float)SceneBounds.WaterHeight);
		Gizmos.DrawLine(vector, pointB);
		Gizmos.DrawLine(pointB, pointB2);
		Gizmos.DrawLine(pointB2, vector2);
		Gizmos.DrawLine(vector2, vector);
	}
}
