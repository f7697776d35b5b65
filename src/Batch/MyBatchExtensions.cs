/*
 * Resolves dotted column paths such as "CALREF.Name" or "ISTD.Q2.PEAK.Area" against sample,
 * compound and level rows, returning a MyDeconstructedRowValue with the item reached, the column
 * name, its value and its type. The last segment is always the column; the earlier segments are
 * taken from the front of a list as relations or child selectors and pushed back when they do not
 * fit the step being tried. Sample relations are resolved by GetRelatedSample, which uses
 * GetPrevious to find the latest earlier-acquired sample of a type in the same batch. Columns are
 * looked up in each item type's static Names dictionary, and the compound and level overloads
 * report unknown columns through Logbook.UnknownField with a null value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.CalcEngine;

namespace ReviewSheet.Batch
{
    /// <summary>
    /// Used by the GetRelatedValue(s) functions. It needs to look up dictionaries in 
    /// the given Sample/Compound's named Item collections (MyCompound.Names, etc).
    /// </summary>
    internal static class MyBatchExtensions
    {
        /// <summary>
        /// Walks leading relation segments from this sample, then reads the last segment as a
        /// sample column. For "PREV.CALREF.Name" the sample moves to the previous sample, then to
        /// that sample's calibration reference, and Name is read there; the result carries
        /// ThisWasARelation false.
        /// </summary>
        public static MyDeconstructedRowValue GetRelatedValue(this MySample sample, IEvaluationContext ctx, string fullColName)
        {
            var split = new List<string>(fullColName.Split('.'));
            if (split.Any())
            {
                var retSample = sample;
                var col = split.Last();
                split.RemoveAt(split.Count - 1);
                string relation;
                bool isRelation;
                // Each pass consumes one front segment, and the loop continues only while segments
                // resolve as relations, so a chain like "PREV.PREV" steps back twice; the first
                // non-relation segment, or running out of segments, ends it.
                do
                {
                    isRelation = false;
                    relation = null;
                    if (split.Any())
                    {
                        relation = split.FirstOrDefault();
                        split.RemoveAt(0);
                        retSample = sample.GetRelatedSample(relation, out isRelation);
                    }

                    if (isRelation)
                    {
                        // A relation whose target sample does not exist gives a result with every
                        // field null, including the column name.
                        if (retSample == null) return new MyDeconstructedRowValue(null, null, null, null, null, null);
                        sample = retSample;
                    }
                } while (isRelation);

                if (relation != null) split.Insert(0, relation);
                object value = null;
                Type valueType = null;
                // An unknown column leaves value and type null here without logging, unlike the
                // compound and level overloads.
                if (MySample.Names.TryGetValue(col, out var colIndex))
                {
                    valueType = MySample.ValueTypes[colIndex];
                    value = sample?.Values[colIndex];
                }

                return new MyDeconstructedRowValue(retSample, sample, col, value, valueType, false);
            }
            else
            {
                return new MyDeconstructedRowValue(null, sample, null, null, null, null);
            }
        }

        /// <summary>
        /// relation must not be null because of ToUpper. A segment that is not a relation comes
        /// back with the input sample and the flag false, which callers use to classify a segment
        /// without moving.
        /// </summary>
        public static MySample GetRelatedSample(this MySample sample, string relation, out bool thisWasARelation)
        {
            switch (relation.ToUpper())
            {
                case "CALREF":
                    thisWasARelation = true;
                    if (sample == null)
                        return null;
                    return sample.CalibrationReferenceSample;
                // The typed relations pass the caller's original spelling on to GetPrevious, which
                // matches sample types ignoring case.
                case "BLANK":
                case "QC":
                case "CC":
                case "CALIBRATION":
                    thisWasARelation = true;
                    if (sample == null)
                        return null;
                    return sample.GetPrevious(relation);
                case "PREV":
                    thisWasARelation = true;
                    if (sample == null)
                        return null;
                    return sample.GetPrevious("PREV");
                default:
                    thisWasARelation = false;
                    return sample;
            }
        }

        /// <summary>
        /// Returns the batch sample with the latest AcqDateTime strictly before this one, limited
        /// to samples whose SampleTypeText equals sampleType, or any type for "PREV". With QC
        /// samples at times 1 and 3 and a blank at 2, a sample at 4 asking for "QC" gets the one at
        /// 3; null when none is earlier.
        /// </summary>
        public static MySample GetPrevious(this MySample sample, string sampleType = null)
        {
            if (sample == null)
                return null;
            // OrderBy is stable, so among equal acquisition times LastOrDefault takes the one
            // enumerated last.
            return sample.Batch.Samples.Values
                .Where(s => string.Equals(sampleType, "PREV", StringComparison.OrdinalIgnoreCase) || string.Equals(s.SampleTypeText, sampleType, StringComparison.OrdinalIgnoreCase))
                .Where(s => s.AcqDateTime < sample.AcqDateTime)
                .OrderBy(s => s.AcqDateTime).LastOrDefault();
        }

        // find the related value in a compound and next levels
        public static MyDeconstructedRowValue GetRelatedValue(this MyCompound compound, IEvaluationContext ctx, string fullColName)
        {
            // outputCompound becomes the result's NavigateItem: the starting compound, the related
            // sample's compound, or the analyte when ISTD moves on to its internal standard.
            var outputCompound = compound;
            string itemTypeStr = "Compound";
            var nameDict = MyCompound.Names;
            var split = new List<string>(fullColName.Split('.'));
            if (split.Count == 0)
                return new MyDeconstructedRowValue(outputCompound, compound, null, null, null, null);

            var col = split.Last();
            split.RemoveAt(split.Count - 1);

            // item, nameDict and itemTypeStr change together at each step so the final column
            // lookup uses the names of the item actually reached.
            Item item = compound;
            int colIndex;
            if (split.Any())
            {
                bool isRelation;
                var relation = split.First();
                split.RemoveAt(0);
                // Without a later relation, "Sample.Name" reads Name from the compound's own
                // sample.
                if (relation.ToUpper() == "SAMPLE") // 'Sample' relation gets next to sample. Only 'ISTD' relation is available in compound.
                {
                    itemTypeStr = "Sample";
                    nameDict = MySample.Names;
                    item = compound.Sample;
                }
                else
                {
                    split.Insert(0, relation);
                }

                if (split.Any())
                {
                    // Every relation is resolved from the starting compound's sample, so earlier
                    // relations only have to exist; the last one decides which sample's same-named
                    // compound replaces the current compound.
                    do
                    {
                        relation = split.First();
                        split.RemoveAt(0);
                        var relatedSample = compound.Sample.GetRelatedSample(relation, out isRelation); // send in the compounds' parent sample. For example, "CALREF.Compound[0].Sample.Name", calls the "Sample.CalibrationReferenceSample", not the compound's CalRef
                        if (!isRelation)
                        {
                            split.Insert(0, relation);
                            break;
                        }

                        if (relatedSample == null) return new MyDeconstructedRowValue(null, null, null, null, null, null);
                        // The last relation may be followed by a field path such as PEAK, so a
                        // next segment that is no relation also ends the relations.
                        var nextIsRelation = false;
                        if (split.Any()) compound.Sample.GetRelatedSample(split[0], out nextIsRelation);
                        if (!nextIsRelation)
                        {
                            itemTypeStr = "Compound";
                            nameDict = MyCompound.Names;
                            // For "CALREF.Peak.Area" this takes the compound with the same
                            // CompoundName from the calibration reference sample, then PEAK reads
                            // its peak.
                            item = outputCompound = compound = relatedSample.GetCompound(compound.CompoundName); // replace this compound w the related sample's corresponding compound. 
                            break;
                        }
                    } while (split.Any()); // if we're on the last relation, we need to set the item/output compound & break.

                    if (split.Any())
                    {
                        // get ISTD
                        relation = split.First();
                        split.RemoveAt(0);
                        if (relation.ToUpper() == "ISTD")
                        {
                            itemTypeStr = "Compound";
                            nameDict = MyCompound.Names;
                            outputCompound = compound;
                            // The analyte stays as outputCompound while later steps such as LEVEL
                            // and Qn run on the internal standard.
                            item = compound = compound.Istd;
                        }
                        else
                        {
                            split.Insert(0, relation);
                        }

                        if (split.Any())
                        {
                            // get level
                            relation = split.First();
                            split.RemoveAt(0);
                            // compound is not replaced here, so a following Qn still picks the
                            // compound's qualifier rather than anything under the level.
                            if (relation.ToUpper() == "LEVEL")
                            {
                                itemTypeStr = "Level";
                                nameDict = MyLevel.Names;
                                item = compound.Level;
                            }
                            else
                            {
                                split.Insert(0, relation);
                            }

                            if (split.Any())
                            {
                                // get qualifier
                                relation = split.First();
                                split.RemoveAt(0);
                                // A qualifier segment is Q or q followed by a 1-based number, so
                                // "Q2" reads qualifier index 1. A non-numeric suffix leaves item
                                // unchanged while the lookup switches to qualifier names.
                                switch (relation[0])
                                {
                                    case 'Q':
                                    case 'q':
                                        itemTypeStr = "Qualifier";
                                        nameDict = MyQualifier.Names;
                                        if (int.TryParse(relation.Substring(1), out var index))
                                            item = compound.GetQualifier(index - 1);
                                        break;
                                    default:
                                        split.Insert(0, relation);
                                        break;
                                }

                                if (split.Any())
                                {
                                    relation = split.First();
                                    split.RemoveAt(0);
                                    // PEAK only moves from a compound or a qualifier; after a
                                    // level or sample it keeps the item and its names unchanged.
                                    if (relation.ToUpper() == "PEAK")
                                    {
                                        // we need to fetch peak or peak qualifier
                                        switch (itemTypeStr)
                                        {
                                            case "Compound":
                                                itemTypeStr = "Peak";
                                                nameDict = MyPeak.Names;
                                                item = (item as MyCompound)?.Peak;
                                                break;
                                            case "Qualifier":
                                                itemTypeStr = "PeakQualifier";
                                                nameDict = MyPeakQualifier.Names;
                                                item = (item as MyQualifier)?.PeakQualifier;
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        split.Insert(0, relation);
                                        // Any other segment in this last position is reported as
                                        // an unknown field for the column, with a null value.
                                        Logbook.UnknownField(ctx, itemTypeStr, col);
                                        return new MyDeconstructedRowValue(outputCompound, compound, col, null, null, null);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // A column missing from the current names dictionary gives -1.
            colIndex = nameDict == null ? -1 : nameDict.TryGetValue(col, out var i) ? i : -1;
            if (colIndex < 0)
            {
                Logbook.UnknownField(ctx, itemTypeStr, col);
                return new MyDeconstructedRowValue(outputCompound, compound, col, null, null, null);
            }
            else
            {
                // item may be null when a relation target is missing, which yields a null value and
                // type but keeps the column name.
                return new MyDeconstructedRowValue(outputCompound, item, col, item?.Values[colIndex], item?.GetValueType(colIndex), null);
            }
        }

        /// <summary>
        /// Reads a single-segment path as a level column; otherwise hands the rest of the path back
        /// with the level's sample or compound as the value, for the caller to resolve further.
        /// </summary>
        public static MyDeconstructedRowValue GetRelatedValue(this MyLevel level, IEvaluationContext ctx, string fullColName)
        {
            var itemTypeStr = "Level";
            var split = new List<string>(fullColName.Split('.'));
            if (split.Count == 0)
                return new MyDeconstructedRowValue(level?.Compound, level, null, null, null, null);
            if (split.Count == 1) // we actually need to return level[x] in this case
            {
                var col = split.Last();
                split.RemoveAt(split.Count - 1);
                // A null level gives -1 and is logged as an unknown field.
                var colIndex = level?.GetNameIndex(col) ?? -1;
                if (colIndex < 0)
                {
                    Logbook.UnknownField(ctx, itemTypeStr, col);
                    return new MyDeconstructedRowValue(level?.Compound, level, col, null, null, null);
                }
                else
                {
                    return new MyDeconstructedRowValue(level?.Compound, level, col, level?.Values[colIndex], level.GetValueType(colIndex), null);
                }
            }

            // "Sample.CALREF.Name" returns column "CALREF.Name" with the sample itself as value
            // and its runtime type, flagged true as a relation.
            switch (split[0].ToUpper())
            {
                case "SAMPLE":
                    split.RemoveAt(0);
                    return new MyDeconstructedRowValue(level?.Compound, level?.Sample, string.Join(".", split), level?.Sample, level?.Sample?.GetType(), true);
                case "COMPOUND":
                    split.RemoveAt(0);
                    return new MyDeconstructedRowValue(level?.Compound, level?.Compound, string.Join(".", split), level?.Compound, level?.Compound?.GetType(), true);
                default:
                    // Any other first segment yields null, without logging.
                    return null;
            }
        }
    }
}
