/*
 * Checks XmlOperations' typed readers and writers on child nodes and attributes, saving with a
 * chosen encoding, XmlSerializable round trips and document signing. Job writes two child nodes in
 * ToXml and reads them back in FromXml; the round-trip test serialises one Job to text, parses it
 * again and fills a fresh Job. Missing or unparsable values fall back to the caller's default or
 * to the type's empty value.
 */
using System;
using System.IO;
using System.Xml;
using GalvoMex;
using GalvoMex.Xml;
using Xunit;

namespace Tests.GalvoMex
{
	[Collection("GalvoMex")]
	public class XmlTests
	{
		public XmlTests() { Lib.Init(); }

		class Job : XmlSerializable
		{
			public int Count;
			public Guid Id;
			public override string RootNodeName => "job";
			public override bool FromXml(XmlNode rootNode)
			{
				// A missing count node gives -1; a missing or unparsable id gives Guid.Empty.
				Count = XmlOperations.GetIntNodeValue(rootNode, "count", -1);
				Id = XmlOperations.GetGuidNodeValue(rootNode, "id");
				return true;
			}
			protected override void ToXml(XmlNode rootNode)
			{
				XmlOperations.CreateIntNode(rootNode, "count", Count);
				XmlOperations.CreateGuidNode(rootNode, "id", Id);
			}
		}

		[Fact]
		public void TypedValuesRoundTripAndMissingOrBadOnesGiveTheDefault()
		{
			// "x1" parses as none of the tested types, so reading it tests every fallback.
			var doc = XmlOperations.CreateDocument("<root><bad>x1</bad></root>");
			var root = doc.DocumentElement;
			var when = new DateTime(2026, 1, 2, 13, 4, 5);
			var id = Guid.NewGuid();
			XmlOperations.CreateIntNode(root, "int", 42);
			// 1L << 40 is 1099511627776, beyond the int range, so the value must survive as a
			// long.
			XmlOperations.CreateLongAttribute(root, "long", 1L << 40);
			XmlOperations.CreateBoolNode(root, "bool", true);
			XmlOperations.CreateGuidAttribute(root, "guid", id);
			XmlOperations.CreateDateTimeNode(root, "when", when);
			XmlOperations.CreateEnumNode(root, "day", DayOfWeek.Friday);
			// Overwrites the existing node's 42 rather than adding a second node.
			XmlOperations.SetIntNodeValue(root, "int", 43);

			Assert.Equal(43, XmlOperations.GetIntNodeValue(root, "int", -1));
			Assert.Equal(1L << 40, XmlOperations.GetLongAttributeValue(root, "long", -1));
			Assert.True(XmlOperations.GetBoolNodeValue(root, "bool", false));
			Assert.Equal(id, XmlOperations.GetGuidAttributeValue(root, "guid"));
			// The time has no sub-second part, so exact equality can hold after a round trip.
			Assert.Equal(when, XmlOperations.GetDateTimeNodeValue(root, "when"));
			Assert.Equal(DayOfWeek.Friday, XmlOperations.GetEnumNodeValue(root, "day", DayOfWeek.Monday));

			Assert.Equal(-1, XmlOperations.GetIntNodeValue(root, "missing", -1));
			// "x1" is not a DayOfWeek name, so the default is returned.
			Assert.Equal(DayOfWeek.Monday, XmlOperations.GetEnumNodeValueFromStringNode(root, "bad", DayOfWeek.Monday));
			Assert.Equal(-1, XmlOperations.GetIntNodeValue(root, "bad", -1));
			Assert.Equal(Guid.Empty, XmlOperations.GetGuidNodeValue(root, "bad"));
			// Without a default argument, an unparsable date reads as DateTime.MinValue.
			Assert.Equal(DateTime.MinValue, XmlOperations.GetDateTimeNodeValue(root, "bad"));
			Assert.True(XmlOperations.GetBoolAttributeValue(root, "missing", true));
			Assert.Equal("dflt", XmlOperations.GetNodeValue(root, "missing", "dflt"));
			// Malformed XML yields null instead of an exception.
			Assert.Null(XmlOperations.CreateDocument("<unclosed>"));
		}

		[Fact]
		public void DocumentSavesWithTheEncodingItWasGiven()
		{
			var doc = XmlOperations.CreateDocument("<a>é</a>", XmlEncodingType.ISO_8859_1);
			string path = Path.GetTempFileName();
			try
			{
				Assert.True(doc.TrySave(path));
				byte[] bytes = File.ReadAllBytes(path);
				Assert.Contains("encoding=\"ISO-8859-1\"", File.ReadAllText(path));
				// In ISO-8859-1, é is the single byte 0xE9.
				Assert.Contains((byte)0xE9, bytes);
				// Reading the file back uses the declared encoding, so é survives.
				Assert.Equal("é", XmlOperations.CreateDocumentFromFile(path).DocumentElement.InnerText);

				Assert.True(XmlOperations.CreateDocument("<a>x</a>", XmlEncodingType.EUC_JP).TrySave(path));
				Assert.Contains("encoding=\"EUC-JP\"", File.ReadAllText(path));
			}
			finally { File.Delete(path); }
		}

		[Fact]
		public void SerializableObjectRoundTrips()
		{
			var job = new Job { Count = 7, Id = Guid.NewGuid() };
			var copy = new Job();
			Assert.True(copy.FromXml(XmlOperations.CreateDocument(job.ToXmlDocument().OuterXml).DocumentElement));
			Assert.Equal(7, copy.Count);
			Assert.Equal(job.Id, copy.Id);
		}

		[Fact]
		public void SignedDocumentVerifiesAndATamperedOneDoesNot()
		{
			var doc = XmlOperations.CreateDocument("<manifest><file name=\"a.upm\" size=\"3\"/></manifest>");
			Assert.True(doc.Sign());
			string signedXml = doc.OuterXml;

			var reloaded = XmlOperations.CreateDocument(signedXml);
			// Verification succeeds and removes the Signature element, as the next assertion
			// shows.
			Assert.True(reloaded.VerifySignature());
			Assert.DoesNotContain("Signature", reloaded.OuterXml);

			// Changing one attribute after signing makes verification fail.
			Assert.False(XmlOperations.CreateDocument(signedXml.Replace("size=\"3\"", "size=\"4\"")).VerifySignature());
			// An unsigned document does not verify.
			Assert.False(XmlOperations.CreateDocument("<manifest/>").VerifySignature());
		}
	}
}
