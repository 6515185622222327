// Stands in for the game's scene files (not written): the later scenes and the prefab table.
using System;
using UnityEngine;

public static partial class Scenes
{
	static void Other(string scene)
	{
	}

	static void Prefabs()
	{
	}
}
