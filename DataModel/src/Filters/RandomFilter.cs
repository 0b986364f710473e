/*
 * Keeps a pseudo-random subset of a dataset's rows, driven only by Seed, so a given seed and row
 * count yield the same subset on each call; only the seed is saved and loaded.
 */
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;
using System;
using System.Collections.Generic;

namespace DataModel.Data.Filters
{
    public class RandomFilter : DataFilter
    {
        public int Seed { get; set; }

        /// <summary>
        /// Draws a fresh seed, so two filters built this way usually pick different rows.
        /// </summary>
        public RandomFilter() : this(new Random().Next())
        {
        }
        public RandomFilter(int Seed)
        {
            CacheIsDisabled = true;
            this.Seed = Seed;
        }

        protected override HashSet<int> GetIndices(Dataset Dataset)
        {
            HashSet<int> Indices = new HashSet<int>();
            Random RDM = new Random(Seed);
            int Observations = Dataset.Observations;
            for (int i = 0; i < Observations; i++)
            {
                // Next(0,100) yields 0 to 99, so 51 of the 100 outcomes keep row i.
                if (RDM.Next(0,100) <= 50)
                {
                    Indices.Add(i);
                }
            }
            return Indices;
        }

        public override void Write(DataBinaryWriter Writer)
        {
            Writer.Write(Seed);
        }

        public override void Read(DataBinaryReader Reader)
        {
            Seed = Reader.ReadInt32();
            // A new seed means a new subset, so anything cached under the old seed is dropped.
            Cache.Clear();
        }

        public override DataFilter Copy()
        {
            // The parameterless constructor draws a random seed, which is then replaced by this
            // filter's Seed; the base settings are copied after it.
            RandomFilter result = new RandomFilter() { Seed = Seed };
            CopyTo(result);
            return result;
        }
    }
}
