using UnityEngine;

/// <summary>
/// Plays every particle system of an explosion in one colour: the given one, or a random one when
/// random is set (the notes that end a song).
/// </summary>
public class RandomColorParticles : MonoBehaviour
{
	public void RunWithColor(Color color, bool random)
	{
		if (random)
		{
			color = new Color(Random.value, Random.value, Random.value, 1f);
		}
		foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>(true))
		{
			particles.startColor = color;
			particles.Play();
		}
	}
}
