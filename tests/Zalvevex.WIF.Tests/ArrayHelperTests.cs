/*
 * xUnit tests for the array and list extension methods, covering statistics, peak finding,
 * permutations, smoothing, compaction, data hashes, Vector3 helpers and conversions. Each is
 * checked against a small input computed by hand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Xunit;
using Zalvevex.WIF;

namespace Zalvevex.WIF.Tests
{
    public class ArrayHelperTests
    {
        [Fact]
        public void StatisticsMinMaxAndPeaks()
        {
            var d = new[] { 1.0, 5, 2, 8, 3 };
            // The mean of 1, 5, 2, 8, 3 is 19/5 = 3.8, and the squared deviations 7.84, 1.44,
            // 3.24, 17.64 and 0.64 sum to 30.8; dividing by 5 gives 6.16, so StatsStdDev divides
            // by the count rather than by count - 1.
            Assert.Equal(3.8, d.StatsAverage(), 9);
            Assert.Equal(Math.Sqrt(6.16), d.StatsStdDev(3.8), 9);
            Assert.Equal(new[] { 3, 0 }, new[] { d.MaxI(), d.MinI() });
            double min, max;
            d.MinAndMax(out min, out max);
            Assert.Equal(new[] { 1.0, 8 }, new[] { min, max });
            Assert.Equal(10L, new[] { 1, 2, 3, 4 }.Sum());
            // The variance of 1 to 4 about the mean 2.5 is (2.25+0.25+0.25+2.25)/4 = 1.25, again
            // divided by the count.
            Assert.Equal(1.25, new short[] { 1, 2, 3, 4 }.Variance(), 9);
            Assert.Equal((short)9, new short[] { 3, 9, -2 }.Max());
            Assert.Equal(2, new[] { 3, 1, 9 }.IndexOfMax());
            // Among the given indices, 1 (value 5) and 3 (value 8) are higher than both
            // neighbours, while 0, 2 and 4 are lower than theirs; an end with a single neighbour
            // still counts as a minimum.
            Assert.Equal(new[] { 1, 3 }, d.MaximaPeaks(new[] { 0, 1, 2, 3, 4 }));
            Assert.Equal(new[] { 0, 2, 4 }, d.MinimaPeaks(new[] { 0, 1, 2, 3, 4 }));
            // These are the indices of the two largest values, largest first: 12 at index 3, then
            // 9 at index 1.
            Assert.Equal(new[] { 3, 1 }, new[] { 4, 9, 1, 12, 7 }.TopKValuesI(2));
            // Three of 1, 5, 9, 5 are above 4, so the result minus 1 is compared with 2.
            Assert.Equal(2, new short[] { 1, 5, 9, 5 }.CountAboveThreshold((short)4) - 1);
            // When every value equals the padding 0, nothing is left to average and the result is
            // NaN.
            Assert.True(double.IsNaN(new short[] { 0, 0 }.AverageAbovePadding(0)));
            // With threshold 2, index 0 (value 1) is dropped while indices 1 and 2 (values 5 and
            // 2) are kept, so a value equal to the threshold stays.
            Assert.Equal(new[] { 1, 2 }, d.IndicesTrimLowValues(new[] { 0, 1, 2 }, 2));
            // These are the differences between consecutive values at the given indices: 5-1 = 4
            // and 2-5 = -3.
            Assert.Equal(new[] { 4.0, -3 }, d.IndicesDeltas(new[] { 0, 1, 2 }));
        }

        [Fact]
        public void RangeMinMaxSkipsOnlyTheExcludedValue()
        {
            // The excluded 0 is skipped wherever it sits; with no argument, 0 counts like any
            // other value.
            var a = new short[] { 0, 5, 3 }.RangeMinMax(0);
            var b = new short[] { 5, 0 }.RangeMinMax(0);
            var c = new short[] { 2, 9, 4, 0 }.RangeMinMax();
            Assert.Equal(new[] { 3.0, 5, 5, 5, 0, 9 }, new[] { a.Min, a.Max, b.Min, b.Max, c.Min, c.Max });
            var d = new short[] { 4, 7, 0 }.RangeMinMax(0);
            Assert.Equal(new[] { 4.0, 7 }, new[] { d.Min, d.Max });
        }

        [Fact]
        public void BitArrayReadsMostSignificantFirst()
        {
            // The first bit is the most significant, so true, false, true is binary 101, which is
            // 5.
            Assert.Equal(5, new BitArray(new[] { true, false, true }).ToInt());
            Assert.Equal(6, new BitArray(new[] { true, true, false }).ToInt());
        }

        [Fact]
        public void PermutationsAndRearrange()
        {
            var p = new[] { 1, 3, 2 };
            // NextPermutation moves to the next lexicographic order, so 1,3,2 becomes 2,1,3; on
            // the last order, 3,2,1, it returns false and leaves the array unchanged.
            Assert.True(p.NextPermutation());
            Assert.Equal(new[] { 2, 1, 3 }, p);
            var last = new[] { 3, 2, 1 };
            Assert.False(last.NextPermutation());
            Assert.Equal(new[] { 3, 2, 1 }, last);
            var vals = new[] { "a", "b", "c" };
            // Element i takes the value at index order[i], so order 2,0,1 turns a,b,c into c,a,b;
            // an order of a different length throws ArgumentException.
            vals.Rearrange(new[] { 2, 0, 1 });
            Assert.Equal(new[] { "c", "a", "b" }, vals);
            Assert.Throws<ArgumentException>(() => vals.Rearrange(new[] { 0 }));
            Assert.Equal(new[] { 1, 2, 3 }, ArrayExtension.Concatenate(new[] { 1 }, new[] { 2, 3 }));
            var only = new[] { "x" };
            // A null first array returns the second array itself, not a copy.
            Assert.Same(only, ArrayExtension.Concatenate(null, only));
        }

        [Fact]
        public void FiltersKeepAConstantAndSmoothASpike()
        {
            var flat = new[] { 2.0, 2, 2, 2, 2 };
            Assert.All(flat.AverageBox(1), v => Assert.Equal(2, v, 6));
            Assert.All(flat.AverageTent(2), v => Assert.Equal(2, v, 9));
            var spike = new[] { 0.0, 0, 9, 0, 0 };
            // A box of radius 1 averages three samples, so the 9 spreads to 3 at indices 1 to 3;
            // rounding hides floating-point error.
            Assert.Equal(new[] { 0.0, 3, 3, 3, 0 }, Array.ConvertAll(spike.AverageBox(1), v => Math.Round(v, 5)));
            // With weights 0.25, 0.5, 0.25, the spike gives 9*0.25 = 2.25 beside it and 9*0.5 =
            // 4.5 at its own index.
            Assert.Equal(new[] { 0, 2.25, 4.5, 2.25, 0 }, spike.Convolve(new[] { 0.25, 0.5, 0.25 }));
            // At the ends, weights that fall outside the array are dropped and the rest are
            // renormalised: 6*0.5/0.75 = 4 and 6*0.25/0.75 = 2.
            Assert.Equal(new[] { 4.0, 2 }, new[] { 6.0, 0 }.Convolve(new[] { 0.25, 0.5, 0.25 }));
        }

        [Fact]
        public void CompactionReturnsTheKeptCount()
        {
            var s = new short[] { 1, 2, 3 };
            var i = new[] { 1, 2, 3 };
            var d = new[] { 1.0, 2, 3 };
            // The average of 1, 2, 3 is 2; values at or above it are moved to the front in order
            // and their count, 2, is returned, and the entries after the count are not checked.
            Assert.Equal(new[] { 2, 2, 2 }, new[] { s.CompactToAboveAverage(), i.CompactToAboveAverage(), d.CompactToAboveAverage() });
            Assert.Equal(new short[] { 2, 3 }, new[] { s[0], s[1] });
            var below = new short[] { 5, 1, 9, 2 };
            Assert.Equal(1, below.CompactToBelowThreshold(3));
            Assert.Equal(new short[] { 1, 2 }, new[] { below[0], below[1] });
        }

        [Fact]
        public void DataHashesFollowTheData()
        {
            Assert.Equal(new[] { 1, 2 }.DataHash(), new[] { 1, 2 }.DataHash());
            Assert.NotEqual(new[] { 1.0, 2 }.DataHash(), new[] { 1.0, 3 }.DataHash());
            Assert.NotEqual("ab".DataHash(), "ac".DataHash());
            // Changing a single component or element changes the hash for each type tested here.
            Assert.NotEqual(new[] { new Vector3(1, 2, 3) }.DataHash(), new[] { new Vector3(1, 2, 4) }.DataHash());
            Assert.NotEqual(new[] { new Vector2 { X = 1 } }.DataHash(), new[] { new Vector2 { X = 2 } }.DataHash());
            // A List and an array with the same elements hash alike.
            Assert.Equal(new List<Vector3> { new Vector3(1, 2, 3) }.DataHash(), new[] { new Vector3(1, 2, 3) }.DataHash());
            var m = new SpaceMapperSimilarity(2, new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 }, new Vector3(1, 0, 0));
            Assert.NotEqual(new List<SpaceMapperSimilarity> { m }.DataHash(), new List<SpaceMapperSimilarity> { new SpaceMapperSimilarity() }.DataHash());
            Assert.NotEqual(Color.Red.DataHash(), Color.Blue.DataHash());
            Assert.Equal(new DateTime(2020, 1, 1).DataHash(), new DateTime(2020, 1, 1).DataHash());
            Assert.Equal(new ulong[] { 5 }.DataHash(), new ulong[] { 5 }.DataHash());
        }

        [Fact]
        public void Vector3Helpers()
        {
            var pts = new[] { new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(2, 3, 0), new Vector3(2, 3, 6) };
            // (2,2,0) is nearest to (2,3,0), at distance 1; an empty array returns -1, as the last
            // assertion checks.
            Assert.Equal(2, pts.IndexOfClosest(new Vector3(2, 2, 0)));
            Assert.Equal(new[] { 1, 0 }, pts.IndicesOfClosest(new[] { new Vector3(5, 0, 0), new Vector3(-1, 0, 0) }));
            Assert.Equal(new List<int> { 3 }, new List<Vector3>(pts).IndicesOfClosest(new List<Vector3> { new Vector3(2, 3, 5) }));
            // The mean of the four points is X 8/4 = 2, Y 6/4 = 1.5 and Z 6/4 = 1.5.
            Assert.Equal(new Vector3(2, 1.5, 1.5), pts.CenterOfGravity());
            var list = new List<Vector3>(pts);
            // SortBy takes a component index, 0 for X and 2 for Z.
            list.SortBy(0);
            Assert.Equal(new[] { 0.0, 2, 2, 4 }, list.ConvertAll(v => v.X));
            list.SortBy(2);
            Assert.Equal(6, list[3].Z);
            Assert.Equal(new PointF(2, 3), pts.ToPointF()[2]);
            Assert.Equal(new[] { 2.0, 3, 6 }, pts.ToVectorN()[3].Values);
            Assert.Equal("@{(0.00, 0.00, 0.00), +(4.00, 0.00, 0.00), ..., +(2.00, 3.00, 0.00), (2.00, 3.00, 6.00)}", pts.ToStr());
            Assert.Equal(-1, new Vector3[0].IndexOfClosest(new Vector3()));
        }

        [Fact]
        public void Conversions()
        {
            Assert.Equal(new[] { 1.0, -2 }, new[] { 1, -2 }.ToF64());
            Assert.Equal(new[] { 1f, -2f }, new short[] { 1, -2 }.ToFloatArray());
            // Shorts are written little-endian, so 1 becomes 01 00 and -2 becomes FE FF in two's
            // complement.
            Assert.Equal(new byte[] { 1, 0, 0xFE, 0xFF }, new short[] { 1, -2 }.ToByteArray());
            Assert.Equal(3, new List<int> { 1, 2, 3 }.Length());
            var t = new[] { 1.0, 5, 3 };
            // Values below 3 become 0, and 3 itself is kept.
            t.Threshold(3);
            Assert.Equal(new[] { 0.0, 5, 3 }, t);
        }
    }
}
