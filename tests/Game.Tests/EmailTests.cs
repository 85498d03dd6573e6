/*
 * Checks that a support mail sent with metadata reports itself sent and logs the composer call
 * with the metadata file attached. It also checks that the file holds two JSON objects back to
 * back: the device details, then the caller's table.
 */
using System.Collections;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class EmailTests : SceneTest
{
	[Fact]
	public void SupportMailIsComposedWithItsMetadataFile()
	{
		string file = Application.persistentDataPath + "/metadata.txt";
		Hashtable metadata = new Hashtable { { "userId", "42" } };
		ZalnoviaEmail.EmailStatus status = ZalnoviaEmail.SendWithMetadata("support@example.com", "Help", "Body", metadata, true);

		Assert.Equal(ZalnoviaEmail.EmailStatus.kSent, status);
		Assert.Contains(m_log, line => line.Contains("email composer to support@example.com") && line.EndsWith("attachment " + file));
		// The device details come first, the caller's metadata straight after.
		string text = File.ReadAllText(file);
		// The two objects are written with no separator, so the split goes just after the first
		// closing brace: in "{...}{...}" the index of "}{" plus one is where the second object
		// begins.
		int split = text.IndexOf("}{") + 1;
		JObject device = JObject.Parse(text.Substring(0, split));
		Assert.Equal(Application.version, (string)device["version"]);
		Assert.Equal(ZalnoviaCore.g_sModel, (string)device["model"]);
		Assert.Equal("42", (string)JObject.Parse(text.Substring(split))["userId"]);

		ZalnoviaEmail.Send("support@example.com", "Help", "Body");
		// A send without metadata logs a line that ends with the quoted body.
		Assert.EndsWith("body 'Body'", m_log[m_log.Count - 1]);
	}
}
