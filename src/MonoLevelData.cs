/*
 * Loads custom level number levNum from a .dat file, or else from the first entry of a .dat.zip
 * archive. The file's second string is a comma-separated header of "code=name" entries. Each name,
 * in header order, selects which field the next bytes fill, so the header also fixes the byte
 * layout. Feature bin data depends on values read before it. The separate cheese lists are
 * combined into sets once all entries are read. Any exception restarts the whole load, and the
 * fifth failure is rethrown to the caller.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using Ionic.Zip;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters
{
    class MonoLevelData
    {

        public enum OverlayFormat { Mono, Color };
        public enum GroundType { Sky, Ground, Crust };

        public Point levelDim;
        public bool isCavern;
        public OverlayFormat overlayFormat;
        public byte[] overlayA;
        public byte[] groundTypes;
        public byte[] GroundAlpha;
        public List<Point> startPositions;
        public List<List<CheeseHole>> cheeseHoles = new List<List<CheeseHole>>();
        public List<Point> featureCoords;
        public Dictionary<Point, List<Tuple<int, int>>> featureBinData;
        /// <summary>
        /// -1 means not yet read; loadFeatBinData refuses to run while either value is still -1.
        /// </summary>
        public int numFeatBins = -1;
        public int binWidth = -1;

        public MonoLevelData(int levNum)
        {
            // Each pass through the loop is one complete attempt. callCounter counts failures, so
            // at most five attempts are made.
            bool exceptionThrown = false;
            int callCounter = 0;
            do
            {
                exceptionThrown = false;
                try
                {
                    string filePath = "Content/LandscapeTextures/Customs/custom" + levNum + ".dat";
                    Stream stream;
                    if (File.Exists(filePath))
                    {
                        stream = File.Open(filePath, FileMode.Open, FileAccess.Read);
                    }
                    else if (File.Exists(filePath + ".zip"))
                    {
                        // The entry is copied into a MemoryStream and rewound, so the reader can
                        // still use it after the archive is disposed and reads it from the start.
                        using (ZipFile zip = ZipFile.Read(filePath + ".zip"))
                        {
                            ZipEntry entry = zip.Entries.FirstOrDefault();
                            if (entry == null)
                            {
                                // An empty archive counts as a failed attempt, just like a missing
                                // file.
                                throw new Exception();
                            }

                            stream = new MemoryStream();
                            entry.Extract(stream);
                            stream.Seek(0, SeekOrigin.Begin);
                        }
                    }
                    else
                    {
                        string[] files = Directory.GetFiles("Content/LandscapeTextures/Customs/custom");
                        // When neither file exists, the thrown exception is caught below and
                        // retried like any other failure.
                        throw new FileNotFoundException();
                    }

                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        // The first string is read only to move past it.
                        reader.ReadString();
                        // Empty entries are dropped. An entry such as "P=levDim" splits into a
                        // type code and a name. An entry without "=" throws when comData[1] is
                        // read, which fails the attempt.
                        string[] comArray = reader.ReadString().Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                        List<int> cheeseSetLens = new List<int>();
                        List<Point> cheeseLocs = new List<Point>();
                        List<int> cheeseRads = new List<int>();

                        foreach (string strInstruct in comArray)
                        {
                            string[] comData = strInstruct.Split("=".ToCharArray());
                            string inst = comData[1];
                            bool isArray;
                            getItemType(comData[0], out isArray);

                            // Names that match no case read nothing from the stream.
                            switch (inst)
                            {
                                case "levDim":
                                    levelDim = reader.ReadPoint();
                                    break;
                                case "isCav":
                                    isCavern = reader.ReadBoolean();
                                    break;
                                case "startPositions":
                                    startPositions = reader.ReadPointList();
                                    break;
                                case "numFeatBins":
                                    numFeatBins = reader.ReadInt32();
                                    break;
                                case "binWidths":
                                    binWidth = reader.ReadInt32();
                                    break;
                                case "featPos":
                                    featureCoords = reader.ReadPointList();
                                    break;
                                case "binDat":
                                    // Needs numFeatBins, binWidths and featPos to appear earlier
                                    // in the header.
                                    loadFeatBinData(reader);
                                    break;
                                case "cheeseSetLens":
                                    // The three cheese lists are only collected here;
                                    // processCheeseData pairs them up after the loop.
                                    cheeseSetLens = reader.ReadIntList();
                                    break;
                                case "cheeseHoles":
                                    cheeseLocs = reader.ReadPointList();
                                    break;
                                case "cheeseRads":
                                    cheeseRads = reader.ReadIntList();
                                    break;
                                case "OverlayFormat":
                                    // One byte cast to the enum: 0 is Mono and 1 is Color.
                                    overlayFormat = (OverlayFormat)reader.ReadByte();
                                    break;
                                case "overlayA":
                                    overlayA = reader.ReadByteArray();
                                    break;
                                case "groundTypes":
                                    groundTypes = reader.ReadByteArray();
                                    break;
                                case "GroundAlpha":
                                    GroundAlpha = reader.ReadByteArray();
                                    break;
                                default:
                                    break;
                            }
                        }

                        processCheeseData(cheeseSetLens, cheeseLocs, cheeseRads);
                    }
                    stream.Close();
                }
                catch (Exception ex)
                {
                    callCounter++;
                    if (callCounter < 5)
                    {
                        exceptionThrown = true;
                    }
                    else
                    {
                        throw ex;
                    }
                }
            } while (exceptionThrown);
        }

        /// <summary>
        /// For each feature point, reads numFeatBins Int32 values and pairs each one with its bin's
        /// upper bound. Example: with binWidth 10 and numFeatBins 3 the keys are 10, 20 and 30.
        /// </summary>
        private void loadFeatBinData(BinaryReader reader)
        {
            featureBinData = new Dictionary<Point, List<Tuple<int, int>>>();


            if (numFeatBins == -1)
            {
                throw new Exception("Error: Num Feat Bins not loaded yet!");
            }
            if (binWidth == -1)
            {
                throw new Exception("Error: Bin Width not loaded yet!");
            }

            // This leading Int32 is consumed; the loop counts come from featureCoords.Count and
            // numFeatBins instead.
            int totalNumBins = reader.ReadInt32();

            for (int i = 0; i < featureCoords.Count; i++)
            {
                List<Tuple<int, int>> binDat = new List<Tuple<int, int>>();
                for (int j = 0; j < numFeatBins; j++)
                {
                    int key = ((j + 1) * binWidth);
                    int val = reader.ReadInt32();

                    binDat.Add(new Tuple<int, int>(key, val));
                }
                // A duplicate point in featureCoords makes Add throw, which fails the attempt.
                featureBinData.Add(featureCoords[i], binDat);
            }
        }

        /// <summary>
        /// Maps a one-letter code to a Type, strips a "[]" suffix and reports it through isArray.
        /// An unknown code returns null.
        /// </summary>
        private Type getItemType(string typeCode, out bool isArray)
        {
            isArray = false;

            if (typeCode.Contains("[]"))
            {
                isArray = true;
                typeCode = typeCode.Replace("[]", "");
            }

            Type ret = null;
            switch (typeCode)
            {
                case "P":
                    ret = typeof(Point);
                    break;
                case "b":
                    ret = typeof(bool);
                    break;
                case "B":
                    ret = typeof(byte);
                    break;
                case "i":
                    ret = typeof(int);
                    break;
                case "c":
                    ret = typeof(Color);
                    break;
            }

            return ret;
        }


        /// <summary>
        /// Splits the flat location and radius lists into consecutive sets. Example: lengths [2, 1]
        /// put entries 0 and 1 in the first set and entry 2 in the second. If the lengths add up to
        /// more than the lists hold, indexing throws and the attempt fails.
        /// </summary>
        private void processCheeseData(List<int> cheeseSetLens, List<Point> cheeseLocs, List<int> cheeseRads)
        {
            cheeseHoles = new List<List<CheeseHole>>();
            int counter = 0;
            for (int i = 0; i < cheeseSetLens.Count; i++)
            {
                List<CheeseHole> cheeseSet = new List<CheeseHole>();
                for (int j = 0; j < cheeseSetLens[i]; j++)
                {
                    CheeseHole ch = new CheeseHole(cheeseLocs[counter], cheeseRads[counter]);
                    cheeseSet.Add(ch);
                    counter++;
                }
                cheeseHoles.Add(cheeseSet);
            }
        }
    }
}
