/*
 * Tests DataManager with encryption on. A MyData saved under the "MyData" PlayerPrefs key hides
 * its name, does not parse as JSON, and loads back with the same JSON serialization. A slot
 * holding plain text makes the first load fail.
 */
using GameDataList;
using LitJson;
using UnityEngine;
using Xunit;

public class SaveDataTests : EngineTest
{
	DataManager dataManager;

	public SaveDataTests()
	{
		GameObject go = new GameObject("CommonController");
		dataManager = go.AddComponent<DataManager>();
		go.AddComponent<EncryptManager>();
		// Set in the constructor so both tests save and load with encryption on.
		dataManager.useEncryption = true;
	}

	[Fact]
	public void EncryptedSlotReadsBackEqualAndIsNotPlainJson()
	{
		MyData data = new MyData();
		data.Name = "Alfie";
		data.Gold = 1234;
		Assert.True(dataManager.DataSave(data));
		string stored = PlayerPrefs.GetString("MyData");
		Assert.DoesNotContain("Alfie", stored);
		Assert.ThrowsAny<JsonException>(() => JsonMapper.ToObject(stored));
		MyData back = dataManager.DataLoad(new MyData());
		Assert.Equal(JsonMapper.ToJson(data), JsonMapper.ToJson(back));
	}

	[Fact]
	public void FirstLoadRefusesCorruptedSlot()
	{
		PlayerPrefs.SetString("MyData", "not a save");
		Assert.False(dataManager.FirstLoadData());
	}
}
