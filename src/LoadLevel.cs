/*
 * Registers with the Updater on Awake. On each simulation update it loads the configured scene
 * index between the Updater's pre-load and post-load calls.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LoadLevel : MonoUpdatable
{
	public int sceneIndexToLoad = 1;

	public override void Init()
	{

	}
	public override void UpdateSim(BoplFixedMath.Fix SimDeltaTime)
	{
		Updater.PreLevelLoad();
		SceneManager.LoadScene(sceneIndexToLoad);
		Updater.PostLevelLoad();
	}
	void Awake()
	{
		Updater.RegisterUpdatable(this);
	}
}
