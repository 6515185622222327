/*
 * At Start, sets the material render queue of this object and each direct child to rQueue, 4000 by
 * default; the other methods play, stop, or move and restart the particle system.
 */
using UnityEngine;

public class RenderFrontThanNGUI : MonoBehaviour
{
	[SerializeField]private int rQueue = 4000;
	
	void Start ()
	{
		renderer.material.renderQueue = rQueue;
		Transform myTransform = transform;
		for (int i = 0; i < myTransform.childCount; i++)
		{
			myTransform.GetChild(i).gameObject.renderer.material.renderQueue = rQueue;
		}
	}
	
	public void ParticleStart()
	{
		gameObject.particleSystem.Play();
	}
	
	public void ParticleStop()
	{
		gameObject.particleSystem.Stop();
	}
	
	public void ParticlePosStart(Vector3 pos)
	{
		// Stopping first makes the effect restart at its new position.
		ParticleStop();
		gameObject.transform.localPosition = pos;
		ParticleStart();
	}
}
