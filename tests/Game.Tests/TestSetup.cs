using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time, each on a fresh engine and data folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : IDisposable
{
	protected string dataFolder;

	protected EngineTest()
	{
		Host.Reset();
		dataFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Host.dataPath = dataFolder;
	}

	public void Dispose()
	{
		Host.Reset();
		if (Directory.Exists(dataFolder)) Directory.Delete(dataFolder, true);
	}
}
