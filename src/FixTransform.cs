/*
 * Holds a fixed-point position, rotation and offset beside Unity's Transform and keeps rotation,
 * right and up consistent whichever one is set. Awake copies the serialized hidden values into the
 * runtime fields, and LateUpdate pushes position and rotation to the Unity transform each frame.
 * SetScale_DPhysicsOnly rescales offset and localScale from startScale. The InstantiateFixed
 * helpers wrap Instantiate between Updater.BeginRegisterPrefab and EndRegisterPrefab, then set the
 * fixed pose on the new instance.
 */
using BoplFixedMath;
using System;
using UnityEngine;

public class FixTransform : MonoBehaviour, ISerializationCallbackReceiver
{
	/// <summary>
	/// Not serialized; its value comes from _position in Awake.
	/// </summary>
	[NonSerialized]
	public Vec2 position;
	public Vec2 offset;
	private BoplFixedMath.Fix rotationInner;
	private Vec2 upInner;
	private Vec2 rightInner;
	[HideInInspector]
	[SerializeField]
	private Vec2 _position;
	[HideInInspector]
	[SerializeField]
	private BoplFixedMath.Fix _rotation;
	[HideInInspector]
	[SerializeField]
	private Vec2 _up;
	[HideInInspector]
	[SerializeField]
	private Vec2 _right;

	/// <summary>
	/// Setting rotation rebuilds right from the angle and up from right; setting up or right
	/// recomputes the other vector and the angle.
	/// </summary>
	public BoplFixedMath.Fix rotation
	{
		get
		{
			return this.rotationInner;
		}
		set
		{
			this.rotationInner = value;
			this.rightInner = new Vec2(value);
			this.upInner = Vec2.MulByI(this.rightInner);
		}
	}

	public Vec2 up
	{
		get
		{
			return this.upInner;
		}
		set
		{
			this.upInner = value;
			this.rightInner = Vec2.MulByNegI(this.upInner);
			this.rotationInner = Vec2.NormalizedVectorAngle(this.rightInner);
		}
	}

	public Vec2 right
	{
		get
		{
			return this.rightInner;
		}
		set
		{
			this.rightInner = value;
			this.upInner = Vec2.MulByI(this.rightInner);
			this.rotationInner = Vec2.NormalizedVectorAngle(this.rightInner);
		}
	}

	public void Awake()
	{
		this.position = this._position;
		this.rotationInner = this._rotation;
		this.upInner = this._up;
		this.rightInner = this._right;
		// startScale is the base that SetScale_DPhysicsOnly multiplies by the current scale.
		this.startScale = base.transform.localScale;
	}
	public Vec2 serializedPosition { get {	return this._position;} }
	public BoplFixedMath.Fix serializedRotation { get {	return this._rotation;} }
	private BoplFixedMath.Fix scale = BoplFixedMath.Fix.One;
	public BoplFixedMath.Fix Scale
	{
		get
		{
			return this.scale;
		}
	}
	public Vector3 startScale {get;set;}
	/// <summary>
	/// Offset is scaled by the new-to-old ratio; for example, going from scale 1 to 2 turns offset
	/// (0.5,0) into (1,0). The sign of the current localScale is kept, so mirrored objects stay
	/// mirrored, and z is forced to 1.
	/// </summary>
	public void SetScale_DPhysicsOnly(BoplFixedMath.Fix scale)
	{
		BoplFixedMath.Fix previousScale = this.scale;
		this.offset *= scale / previousScale;
		this.scale = scale;
		float scaleFactor = (float)scale;
		float signX = Mathf.Sign(base.transform.localScale.x);
		float signY = Mathf.Sign(base.transform.localScale.y);
		base.transform.localScale = new Vector3((float)this.startScale.x * scaleFactor * signX, (float)(this.startScale.y * scaleFactor * signY), 1f);
	}
	public bool IsDestroyed {get;set;}
	public bool IsDuplicated {get;set;}
	public void LateUpdate()
	{
		this.SyncTransform();
	}

	public void SyncTransform()
	{
		// 57.29578 converts the radian rotation to degrees about the z axis.
		base.transform.SetPositionAndRotation((Vector3)position, Quaternion.AngleAxis((float)rotationInner * 57.29578f, Vector3.forward));
	}

	public static T InstantiateFixed<T>(T prefab, Vec2 pos, BoplFixedMath.Fix rotation) where T : MonoBehaviour
	{
		Updater.BeginRegisterPrefab();
		var instance = Instantiate(prefab, (Vector3)pos, Quaternion.AngleAxis((float)rotation * 57.29578f, Vector3.forward));
		Updater.EndRegisterPrefab();
		var fixTrans = instance.GetComponent<FixTransform>();
		fixTrans.position = pos;
		fixTrans.rotation = rotation;
		return instance;
	}

	public static GameObject InstantiateFixed(GameObject prefab, Vec2 pos, BoplFixedMath.Fix rotation)
	{
		Updater.BeginRegisterPrefab();
		GameObject instance = Instantiate(prefab, (Vector3)pos, Quaternion.AngleAxis((float)rotation * 57.29578f, Vector3.forward));
		// An inactive instance is switched on and off again while registration is still open, so
		// Unity runs its Awake inside that bracket; it ends up inactive.
		if (!instance.activeSelf) {
			instance.SetActive(true);
			instance.SetActive(false);
		}
		Updater.EndRegisterPrefab();
		var fixTrans = instance.GetComponent<FixTransform>();
		fixTrans.position = pos;
		fixTrans.rotation = rotation;
		return instance;
	}
	
	public static T InstantiateFixed<T>(T prefab, Vec2 pos) where T : MonoBehaviour
	{
		Updater.BeginRegisterPrefab();
		var instance = Instantiate(prefab, (Vector3)pos, Quaternion.identity);
		Updater.EndRegisterPrefab();
		var fixTrans = instance.GetComponent<FixTransform>();
		fixTrans.position = pos;
		// With no rotation given, the inner fields are set directly to the zero-angle pose instead
		// of going through the rotation setter.
		fixTrans.rotationInner = BoplFixedMath.Fix.Zero;
		fixTrans.upInner = Vec2.up;
		fixTrans.rightInner = Vec2.right;
		return instance;
	}
	
	public static GameObject InstantiateFixed(GameObject prefab, Vec2 pos)
	{
		Updater.BeginRegisterPrefab();
		GameObject instance = Instantiate(prefab, (Vector3)pos, Quaternion.identity);
		if (!instance.activeSelf) {
			instance.SetActive(true);
			instance.SetActive(false);
		}
		Updater.EndRegisterPrefab();
		var fixTrans = instance.GetComponent<FixTransform>();
		fixTrans.position = pos;
		fixTrans.rotationInner = BoplFixedMath.Fix.Zero;
		fixTrans.upInner = Vec2.up;
		fixTrans.rightInner = Vec2.right;
		return instance;
	}

	public BoplFixedMath.Fix ComputeCheckSum()
	{
		// A weighted sum of the pose; for example, position (1,2) with rotation 0 gives 8.
		return this.position.x * (BoplFixedMath.Fix)2L + this.position.y * (BoplFixedMath.Fix)3L + this.rotation * (BoplFixedMath.Fix)5L;
	}

	public void OnValidate()
	{
		this.updateFixedValues();
	}

	private void Reset()
	{
		this.updateFixedValues();
	}

	
	public void updateFixedValues(){
	}

	public void OnBeforeSerialize()
	{
		this.updateFixedValues();
	}

	public void OnAfterDeserialize()
	{
	}
}
