/*
 * Checks the two stores of saved values. Prefs writes a named file that a new instance reads back,
 * and the whole file is rejected when a line's check value no longer matches. ZalnoviaPlayerPrefs
 * keeps a device store apart from a profile store, and hands the profile values to a cloud Prefs
 * instance once one is given on request.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class PrefsTests : SceneTest
{
	[Fact]
	public void PrefsFileKeepsItsValuesAndRefusesAFileEditedByHand()
	{
		string path = Prefs.BuildPath("PrefsTest");
		// Deleting the file first makes the test start with no saved values.
		File.Delete(path);
		Prefs prefs = new Prefs("PrefsTest");
		prefs.SetInt("coins", 12);
		prefs.SetFloat("volume", 0.5f);
		// The value holds = and , characters, showing that these survive the file format.
		prefs.SetString("name", "a=b,c");

		// A new instance reads the file written by the first, so the values were saved as they
		// were set.
		Prefs reloaded = new Prefs("PrefsTest");
		Assert.Equal(12, reloaded.GetInt("coins"));
		Assert.Equal(0.5f, reloaded.GetFloat("volume"));
		Assert.Equal("a=b,c", reloaded.GetString("name"));
		// A missing key gives the default passed in, here 7.
		Assert.Equal(7, reloaded.GetInt("missing", 7));

		// Raising the coins by hand breaks the line's check value: the whole file is refused.
		File.WriteAllText(path, File.ReadAllText(path).Replace(",i12", ",i99"));
		Prefs edited = new Prefs("PrefsTest");
		Assert.Equal(0, edited.Count);
		Assert.Equal(0, edited.GetInt("coins"));
		Assert.Contains(m_log, line => line.Contains("parse error! Check value error"));
	}

	[Fact]
	public void PlayerPrefsKeepTheirValuesInTheDeviceAndProfileStores()
	{
		// Both stores are cleared: true selects the device store, and no flag selects the profile.
		ZalnoviaPlayerPrefs.DeleteAll(true);
		ZalnoviaPlayerPrefs.DeleteAll(false);
		ZalnoviaPlayerPrefs.SetInt("NumCarsOwned", 3, true);
		ZalnoviaPlayerPrefs.SetString("LastLoadedStage", "Countryside", true);
		ZalnoviaPlayerPrefs.SetInt("PlayerLevel", 5);
		ZalnoviaPlayerPrefs.SetFloat("StuntXP", 2.5f);
		ZalnoviaPlayerPrefs.DeleteKey("LastLoadedStage", true);

		// A new instance reads what the first one wrote.
		Object.DestroyImmediate(ZalnoviaSingleton<ZalnoviaPlayerPrefs>.Get.gameObject);
		Assert.Equal(3, ZalnoviaPlayerPrefs.GetInt("NumCarsOwned", 0, true));
		Assert.Equal("none", ZalnoviaPlayerPrefs.GetString("LastLoadedStage", "none", true));
		Assert.Equal(5, ZalnoviaPlayerPrefs.GetInt("PlayerLevel"));
		Assert.Equal(2.5f, ZalnoviaPlayerPrefs.GetFloat("StuntXP"));
		// A key written only to the device store reads as 0 from the profile.
		Assert.Equal(0, ZalnoviaPlayerPrefs.GetInt("NumCarsOwned"));

		// Clearing the device store leaves the profile.
		ZalnoviaPlayerPrefs.DeleteAll(true);
		Assert.Equal(0, ZalnoviaPlayerPrefs.GetInt("NumCarsOwned", 0, true));
		Assert.Equal(5, ZalnoviaPlayerPrefs.GetInt("PlayerLevel"));
	}

	class CloudProfile : ICloudPrefs
	{
		public Prefs CloudPrefs { get; } = new Prefs("PrefsTestCloud");
	}

	[Fact]
	public void ProfileValuesGoToTheCloudPrefsInstanceOnceHanded()
	{
		CloudProfile cloud = new CloudProfile();
		cloud.CloudPrefs.Clear();
		int requests = 0;
		// The handler counts requests and hands over the cloud profile from inside the request.
		System.Action handOver = () =>
		{
			requests++;
			ZalnoviaPlayerPrefs.SetCloudPrefsInstance(cloud);
		};
		ZalnoviaPlayerPrefs.RequestCloudPrefsInstance += handOver;
		ZalnoviaPlayerPrefs.SetInt("PlayerXP", 40);
		ZalnoviaPlayerPrefs.SetInt("StoreEnabled", 0, true);
		ZalnoviaPlayerPrefs.GetInt("PlayerXP");
		ZalnoviaPlayerPrefs.RequestCloudPrefsInstance -= handOver;

		// Three calls raise a single request, and only the profile value reaches the cloud Prefs.
		Assert.Equal(1, requests);
		Assert.Equal(40, cloud.CloudPrefs.GetInt("PlayerXP"));
		Assert.False(cloud.CloudPrefs.HasKey("StoreEnabled"));
	}
}
