using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The bar that binds notes: its parts share one material.
/// </summary>
public class BindingController : MonoBehaviour
{
	public List<GameObject> parts = new List<GameObject>();

	public Material Material
	{
		set
		{
			foreach (GameObject part in parts)
			{
				part.GetComponent<MeshRenderer>().sharedMaterial = value;
			}
		}
	}
}
