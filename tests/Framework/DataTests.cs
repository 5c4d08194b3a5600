using System;
using System.Collections;
using System.Collections.Generic;
using JalbeVio;
using JalbeVio.Data;
using Xunit;

namespace Tests.Framework
{
	public class DataTests
	{
		private static SaveManager NewSaveManager(SaveFile.EOutputMode mode)
		{
			SaveManager manager = (SaveManager)Activator.CreateInstance(typeof(SaveManager), true);
			manager.OutputMode = mode;
			manager.Initialize();
			manager.AddPatternEntry("Coins", 0);
			manager.AddPatternEntry("Name", "");
			manager.CreateMainSave();
			return manager;
		}

		[Theory]
		[InlineData(SaveFile.EOutputMode.Xml)]
		[InlineData(SaveFile.EOutputMode.Json)]
		[InlineData(SaveFile.EOutputMode.Binary)]
		public void SaveWrittenBySaveManagerIsReadBackFromItsFile(SaveFile.EOutputMode mode)
		{
			TestHost.Fresh();
			SaveManager first = NewSaveManager(mode);
			first.SetValue("Coins", 42);
			first.SetValue("Name", "Zo\u00eb \u00c5ngstr\u00f6m");
			first.WriteSaves();

			SaveManager second = NewSaveManager(mode);

			Assert.Equal(42, second.GetValue("Coins"));
			Assert.Equal("Zo\u00eb \u00c5ngstr\u00f6m", second.GetValue("Name"));
		}

		[Fact]
		public void LocalizationReadsTextsById()
		{
			TestHost.Fresh();
			TestHost.WriteResource("Localization/English.xml",
				"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Texts>\n\t<Text id=\"Play\" text=\"Play &amp; win\"/>\n\t<Text id=\"Quit\" text=\"Quit\"/>\n</Texts>\n");
			Localization.MissingCase = Localization.EMissingTextBehaviour.DisplayKey;

			Assert.True(Localization.LoadLanguage("English"));
			Assert.Equal("Play & win", Localization.GetLocalizedText("Play"));
			Assert.False(Localization.GetLocalizedText("Nowhere", out string missing));
			Assert.Equal("Nowhere", missing);
		}

		[Fact]
		public void HashtableRoundTripsThroughTypedBinarySerializer()
		{
			Hashtable table = new Hashtable { { "level", 3 }, { "name", "Lima" }, { "ratio", 0.5f }, { "list", new ArrayList { (byte)1, "two" } } };

			Hashtable back = TypedBinarySerializer.ParseBinary(table.ToBinary(true).ToArray());

			Assert.Equal(3, back["level"]);
			Assert.Equal("Lima", back["name"]);
			Assert.Equal(0.5f, back["ratio"]);
			Assert.Equal(new ArrayList { (byte)1, "two" }, (ArrayList)back["list"]);
		}

		[Fact]
		public void MiniJsonDecodesWhatItEncoded()
		{
			Hashtable value = new Hashtable { { "name", "Lima \"north\"" }, { "ok", true }, { "none", null }, { "list", new ArrayList { 1.5, "x" } } };

			Hashtable back = (Hashtable)MiniJson.JsonDecode(MiniJson.JsonEncode(value, 0, 4), true);

			Assert.True(MiniJson.LastDecodeSuccessful());
			Assert.Equal("Lima \"north\"", back["name"]);
			Assert.Equal(true, back["ok"]);
			Assert.Null(back["none"]);
			Assert.Equal(new ArrayList { 1.5, "x" }, (ArrayList)back["list"]);
		}
	}
}
