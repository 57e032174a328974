using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Xunit;
using Zalvevex.WIF;

namespace Zalvevex.WIF.Tests
{
    /// <summary>
    /// A caller's own change-tracked class that serializes itself through the library.
    /// </summary>
    [Serializable]
    public class Patient : WifObject, ISerializable
    {
        public string Name;
        public double Weight;
        [NonSerialized]
        public int Version;
        [NonSerialized]
        public Dictionary<string, object> Unrestored = new Dictionary<string, object>(), Unassigned = new Dictionary<string, object>();
        /// <summary>
        /// The tests show this event stays out of the stream and out of AllFieldsString.
        /// </summary>
        public event EventHandler Changed;

        public Patient() { }

        protected Patient(SerializationInfo info, StreamingContext context)
        {
            // Fields missing from the stream keep their current value and are listed in
            // Unrestored; stream entries with no matching field go to Unassigned.
            Serialization.DeserializeObjectFields(this, info, context, out Version, Unrestored, Unassigned);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // 7 is written as the serialization version and comes back in Version after loading.
            Serialization.SerializeObjectFields(this, info, context, 7);
        }
    }

    /// <summary>
    /// Two stages written the way a caller writes them; Stage2 needs Stage1.
    /// </summary>
    class Pipeline
    {
        public WifObject Host = new WifObject();
        public int Runs1, Runs2;

        public void Stage1()
        {
            // A true result means the stage runs; each one is closed by ComputeStageEnd after the
            // work.
            if (WifShared.ComputeStageBgn(null, Host))
            {
                Runs1++;
                WifShared.ComputeStageEnd(Host);
            }
        }

        public void Stage2()
        {
            // Stage1 is passed as the prerequisite, so calling Stage2 first also runs Stage1.
            if (WifShared.ComputeStageBgn(Stage1, Host))
            {
                Runs2++;
                WifShared.ComputeStageEnd(Host);
            }
        }
    }

    public class TrackingTests
    {
        [Fact]
        public void TickMovesOnlyOnARealChange()
        {
            var f = new F64Obj(1.5);
            long tick = f.LastUpdateTicks;
            // Setting an equal value leaves the tick alone.
            f.Value = 1.5;
            Assert.Equal(tick, f.LastUpdateTicks);
            f.Value = 2.5;
            Assert.True(f.LastUpdateTicks > tick);

            var b = new BoolObj(false);
            var s = new StringObj("a");
            var v = new Vector3_Obj();
            long bt = b.LastUpdateTicks, st = s.LastUpdateTicks, vt = v.LastUpdateTicks;
            b.IsTrue = false; s.Value = "a"; v.X = 0;
            Assert.Equal(new[] { bt, st, vt }, new[] { b.LastUpdateTicks, s.LastUpdateTicks, v.LastUpdateTicks });
            b.IsTrue = true; s.Value = "b"; v.Z = 3;
            Assert.True(b.LastUpdateTicks > bt && s.LastUpdateTicks > st && v.LastUpdateTicks > vt);
        }

        [Fact]
        public void PropertyUpdateComparesMapperByReferenceAndValuesByEquality()
        {
            var host = new WifObject();
            var mapper = new SpaceMapperSimilarity();
            SpaceMapperSimilarity field = mapper;
            // The mapper is compared by reference, so a fresh instance counts as a change;
            // DateTime and Vector3_I32 compare by value.
            Assert.False(host.PropertyUpdate(ref field, mapper));
            Assert.True(host.PropertyUpdate(ref field, new SpaceMapperSimilarity()));
            var date = new DateTime(2020, 1, 1);
            Assert.False(host.PropertyUpdate(ref date, new DateTime(2020, 1, 1)));
            Vector3_I32 vec = new Vector3_I32(1, 2, 3);
            Assert.False(host.PropertyUpdate(ref vec, new Vector3_I32(1, 2, 3)));
            Assert.True(host.PropertyUpdate(ref vec, new Vector3_I32(1, 2, 4)));
        }

        [Fact]
        public void UidChangesOnlyAfterContentsChanged()
        {
            var f = new F64Obj(1);
            string uid = f.UID;
            Assert.StartsWith(WifShared.DicomUidPrefixOfCompany, uid);
            // Nothing has changed since creation, so the UID stays.
            f.ModifyUidIfContentsChanged();
            Assert.Equal(uid, f.UID);
            f.Value = 2;
            f.ModifyUidIfContentsChanged();
            Assert.NotEqual(uid, f.UID);
        }

        [Fact]
        public void CopyPropsAndSwapProps()
        {
            var a = new F64Obj(1);
            var b = new F64Obj(2);
            a.AssociatedDataSet("k", "va");
            WifObject.CopyProps(a, b);
            // CopyProps copies the tick and the associated data; the later write to b shows the
            // two objects do not share one dictionary.
            Assert.Equal(a.LastUpdateTicks, b.LastUpdateTicks);
            Assert.Equal("va", b.AssociatedDataGet("k"));
            b.AssociatedDataSet("k", "vb");
            Assert.Equal("va", a.AssociatedDataGet("k"));

            var c = new F64Obj(3);
            string guidA = a.GuidHex, guidC = c.GuidHex;
            long tickA = a.LastUpdateTicks, tickC = c.LastUpdateTicks;
            // SwapProps exchanges GUID, tick and associated data.
            a.SwapProps(c);
            Assert.Equal(new[] { guidC, guidA }, new[] { a.GuidHex, c.GuidHex });
            Assert.Equal(new[] { tickC, tickA }, new[] { a.LastUpdateTicks, c.LastUpdateTicks });
            Assert.Null(a.AssociatedDataGet("k"));
            Assert.Equal("va", c.AssociatedDataGet("k"));
        }

        [Fact]
        public void MarshalByRefObjectTracksChanges()
        {
            var o = new WifObjectMarshalByRef();
            long tick = o.LastUpdateTicks;
            // Only a newer tick is taken; an older one is ignored.
            o.UpdateIfNewer(tick - 1);
            Assert.Equal(tick, o.LastUpdateTicks);
            o.UpdateIfNewer(tick + 100);
            Assert.Equal(tick + 100, o.LastUpdateTicks);
            o.AssociatedDataSet("x", 1);
            Assert.Equal(1, o.AssociatedDataGet("x"));
        }

        [Fact]
        public void AssociatedDataAndBinderKeysPerTypeAndMoniker()
        {
            var host = new WifObject();
            Assert.Null(host.AssociatedDataGet("none"));
            host.AssociatedData["a"] = 1;
            // One "key: value" line per entry, ending in CRLF.
            Assert.Equal("a: 1\r\n", host.AdString);

            // Entries are keyed by type and moniker. The same pair returns the stored object
            // without calling the factory, another moniker makes a new one, and another type under
            // the same moniker finds nothing.
            var list = AssociatedDataBinder.Bind(host, () => new List<int> { 1 }, "m");
            Assert.Same(list, AssociatedDataBinder.Bind<List<int>>(host, () => new List<int>(), "m"));
            Assert.NotSame(list, AssociatedDataBinder.Bind(host, () => new List<int>(), "other"));
            Assert.Null(AssociatedDataBinder.Get<List<string>>(host, "m"));
            // Without a moniker the key is the type alone.
            AssociatedDataBinder.Set(host, "text");
            Assert.Equal("text", AssociatedDataBinder.Get<string>(host));
            Assert.Same(list, AssociatedDataBinder.Unbind<List<int>>(host, "m"));
            Assert.Null(AssociatedDataBinder.Get<List<int>>(host, "m"));
        }

        [Fact]
        public void ShimRebuildsAValueLostInDeserialization()
        {
            var host = new F64Obj(1);
            var first = AssociatedDataShim<List<int>>.Bind(host, () => new List<int> { 5 }, "cache");
            Assert.Same(first, AssociatedDataShim<List<int>>.Bind(host, () => new List<int>(), "cache"));
            // With a null factory and no stored value of this type, Bind gives null.
            Assert.Null(AssociatedDataShim<List<string>>.Bind(host, null, "cache"));

            // The cached list does not survive the round trip, so Bind on the copy runs the
            // factory again.
            var copy = (F64Obj)Serialization.DeserializeFromByteArray(Serialization.SerializeToByteArray(host));
            var rebuilt = AssociatedDataShim<List<int>>.Bind(copy, () => new List<int> { 6 }, "cache");
            Assert.Equal(new[] { 6 }, rebuilt);
            Assert.Equal(new[] { 6 }, AssociatedDataShim<List<int>>.Unbind(copy, "cache"));
        }

        [Fact]
        public void StageRunsOnceUntilInvokedAgain()
        {
            var p = new Pipeline();
            p.Stage2();
            p.Stage2();
            Assert.Equal(new[] { 1, 1 }, new[] { p.Runs1, p.Runs2 });
            // ComputeStageInvoke forces that stage to run again; Stage2 still does not rerun
            // afterwards.
            WifShared.ComputeStageInvoke(p.Stage1, p.Host);
            p.Stage2();
            Assert.Equal(new[] { 2, 1 }, new[] { p.Runs1, p.Runs2 });
            WifShared.ComputeStageInvoke(p.Stage2, p.Host);
            Assert.Equal(new[] { 2, 2 }, new[] { p.Runs1, p.Runs2 });
        }

        [Fact]
        public void CounterAndFieldsString()
        {
            long a = WifShared.GlobalAutoIncrementCounter();
            // Each call moves the counter by exactly one.
            Assert.Equal(a + 1, WifShared.GlobalAutoIncrementCounter());
            Assert.Contains("Name: Ann\r\n", WifShared.AllFieldsString(new Patient { Name = "Ann" }));
        }

        [Theory]
        [InlineData("p.bin", false)]
        [InlineData("p.soap", true)]
        [InlineData("p.bin.gz", false)]
        [InlineData("p.soap.gz", true)]
        public void FileRoundTrip(string fileName, bool soap)
        {
            var p = new Patient { Name = "Ann", Weight = 61.5 };
            p.AssociatedDataSet("ward", "B2");
            // The GUID folder does not exist yet; SaveToFile creates it.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), fileName);
            Serialization.SaveToFile(p, path, soap);
            var back = (Patient)Serialization.LoadFromFile(path, soap);
            // Version 7 comes from GetObjectData, and GuidHex survives the round trip.
            Assert.Equal(new object[] { "Ann", 61.5, 7, "B2", p.GuidHex },
                new object[] { back.Name, back.Weight, back.Version, back.AssociatedDataGet("ward"), back.GuidHex });
            // A missing file gives null instead of throwing.
            Assert.Null(Serialization.LoadFromFile(path + ".missing"));
        }

        [Fact]
        public void StreamsArraysAndBase64RoundTrip()
        {
            var f = new F64Obj(4.25);
            f.AssociatedDataSet("k", 3);
            var ms = new MemoryStream();
            Serialization.SaveToStream(f, ms);
            // Rewind so that reading starts at the written data.
            ms.Position = 0;
            Assert.Equal(4.25, ((F64Obj)Serialization.LoadFromStream(ms)).Value);

            byte[] bytes = Serialization.SerializeToByteArray(f);
            var padded = new byte[bytes.Length + 3];
            // Three bytes of padding in front exercise the offset and length overload.
            Array.Copy(bytes, 0, padded, 3, bytes.Length);
            Assert.Equal(3, ((F64Obj)Serialization.DeserializeFromByteArray(padded, 3, bytes.Length)).AssociatedDataGet("k"));
            var soap = new Patient { Name = "Bo" };
            Assert.Equal("Bo", ((Patient)Serialization.DeserializeFromByteArray(Serialization.SerializeToByteArray(soap, true), true)).Name);

            var gz = new MemoryStream();
            // leaveOpen keeps gz usable after the GZipStream is disposed, and disposing it flushes
            // the compressed data before ToArray.
            using (var z = new System.IO.Compression.GZipStream(gz, System.IO.Compression.CompressionMode.Compress, true))
                z.Write(bytes, 0, bytes.Length);
            Assert.Equal(4.25, ((F64Obj)Serialization.DeserializeFromGzippedByteArray(gz.ToArray())).Value);

            string[] base64 = Serialization.SerializeToBase64(f);
            Assert.Equal(4.25, ((F64Obj)Serialization.DeSerializeFromBase64(base64)).Value);
            // The compacted array still decodes.
            Assert.Equal(4.25, ((F64Obj)Serialization.DeSerializeFromBase64(Serialization.CompactBase64Array(base64))).Value);
        }

        [Fact]
        public void HashOfSerializedStreamIsStableForEqualObjects()
        {
            // Both objects get the same GuidHex so that only the other field values decide the
            // hash.
            var a = new Patient { Name = "Ann", Weight = 1, GuidHex = new string('a', 32) };
            var b = new Patient { Name = "Ann", Weight = 1, GuidHex = new string('a', 32) };
            Assert.Equal(Serialization.HashFromSerializedByteStream(a), Serialization.HashFromSerializedByteStream(b));
            b.Weight = 2;
            Assert.NotEqual(Serialization.HashFromSerializedByteStream(a), Serialization.HashFromSerializedByteStream(b));
        }

        [Fact]
        public void DeserializeReportsUnknownAndMissingFields()
        {
            var info = new SerializationInfo(typeof(Patient), new FormatterConverter());
            // The version is read from this key.
            info.AddValue("_SerializationVersion", 3);
            info.AddValue("Name", "Cy");
            info.AddValue("Extra", 9);
            var target = new Patient { Weight = 8 };
            var unrestored = new Dictionary<string, object>();
            var unassigned = new Dictionary<string, object>();
            int version;
            Serialization.DeserializeObjectFields(target, info, new StreamingContext(), out version, unrestored, unassigned);
            Assert.Equal(3, version);
            Assert.Equal("Cy", target.Name);
            // Weight is absent from info, so it keeps 8 and is reported as unrestored.
            Assert.Equal(8.0, unrestored["Weight"]);
            Assert.Equal(new[] { "Extra" }, unassigned.Keys);

            // A listener that cannot be serialized stays out, and a same-version round trip leaves nothing over.
            var withEvent = new Patient { Name = "Di" };
            withEvent.Changed += (o, e) => target.Weight++;
            var back = (Patient)Serialization.DeserializeFromByteArray(Serialization.SerializeToByteArray(withEvent));
            Assert.Equal("Di", back.Name);
            Assert.Empty(back.Unrestored);
            Assert.Empty(back.Unassigned);
            Assert.DoesNotContain("Changed", WifShared.AllFieldsString(withEvent));

            var copy = new Patient();
            // Copies Name and Weight from target.
            Serialization.CopySerializeableFields(target, copy);
            Assert.Equal(new object[] { "Cy", 8.0 }, new object[] { copy.Name, copy.Weight });
        }
    }
}
