/*
 * Sets one start color on, or starts playback of, every particle system in the particles array.
 */
using UnityEngine;

public class ParticlesRunner : MonoBehaviour 
{
    public ParticleSystem[] particles;

	public void SetColor(Color c)
	{
		foreach(ParticleSystem p in particles)
		{
			p.startColor = c;
		}
	}

	public void Play()
	{
		foreach(ParticleSystem p in particles)
		{
			p.Play();
		}
	}
}
