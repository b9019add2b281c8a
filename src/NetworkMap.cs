/*
 * Maps each primary gamer to a list of sub gamers. otherPrims mirrors the keys except the local
 * primary client, which is taken from the first local gamer at construction. Removals are only
 * queued by Remove and applied in Update. GetEncodedStr and SetFromEncodedStr turn the map into
 * the text form "A:A,B|C:C" and back, keyed by GamerName and resolved through
 * NetworkMgr.getNetGamer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace RoboCritters
{
    public class NetworkMap
    {
        private Dictionary<NetGamer, List<NetGamer>> networkMap;
        private List<NetGamer> otherPrims;
        private List<NetGamer> deleteList;
        private NodeType nodeType;
        private LocalNetGamer primaryClient;

        public NodeType NodeType { get { return nodeType; } }
        public LocalNetGamer PrimaryClient { get { return primaryClient; } }

        public NetworkMap(NodeType nodeType)
        {
            this.nodeType = nodeType;
            networkMap = new Dictionary<NetGamer, List<NetGamer>>();
            otherPrims = new List<NetGamer>();
            // Requires at least one local gamer to exist when the map is built.
            primaryClient = NetworkMgr.networkingEnvMgr.LocalGamers[0];
            deleteList = new List<NetGamer>();
        }

        public bool MapIsSetup()
        {
            //NOTE: THIS ONLY WORKS FOR THE HOST BECAUSE HE'S THE ONLY ONE TO CONTAIN ALL 
            //THE PRIMARIES IN IT'S NETWORK MAP. THIS WAS DONE SO THE FOR THE HOST, WE CAN
            //KEEP TRACK OF ALL THE PRIMARIES WITHOUT HAVING TO ITERATE THROUGH THE ENTIRE 
            //DICTIONARY 

            return (networkMap.Count > 0 && otherPrims.Count > 0);
        }

        /// <summary>
        /// If the gamer is already a key, the call is ignored and the first list is kept.
        /// </summary>
        public void Add(NetGamer gamer, List<NetGamer> subs)
        {
            if (!networkMap.ContainsKey(gamer))
            {
                networkMap.Add(gamer, subs);
                if (gamer != primaryClient)
                {
                    otherPrims.Add(gamer);
                }
            }
        }

        /// <summary>
        /// The gamer stays in the map until the next Update.
        /// </summary>
        public void Remove(NetGamer gamer)
        {
            deleteList.Add(gamer);
        }

        /// <summary>
        /// getPrimaryGamer searches the sub lists, so a primary matches itself only when it appears
        /// in its own list. Removing a primary drops its whole row, while removing any other gamer
        /// takes it out of its primary's list.
        /// </summary>
        public void Update()
        {
            foreach (NetGamer gamer in deleteList)
            {
                NetGamer primGamer = getPrimaryGamer(gamer);
                if (primGamer != null)
                {
                    if (primGamer == gamer)
                    {
                        networkMap.Remove(gamer);
                        otherPrims.Remove(gamer);
                    }
                    else
                    {
                        networkMap[primGamer].Remove(gamer);
                    }
                }
            }
            deleteList.Clear();
        }

        /// <summary>
        /// Returns the key of the first row whose list contains gamer, or null when no row does.
        /// </summary>
        public NetGamer getPrimaryGamer(NetGamer gamer)
        {
            if (networkMap != null)
            {
                foreach (KeyValuePair<NetGamer, List<NetGamer>> gamerRow in networkMap)
                {
                    foreach (NetGamer cell in gamerRow.Value)
                    {
                        if (cell == gamer)
                        {
                            return gamerRow.Key;
                        }
                    }
                }
            }
            return null;
        }

        public List<NetGamer> getPrimSubGamers(NetGamer gamer)
        {
            NetGamer primaryGamer = getPrimaryGamer(gamer);
            if (networkMap != null && primaryGamer != null && networkMap.ContainsKey(primaryGamer))
            {
                // Returns the stored list itself, so changes to it alter the map.
                return networkMap[primaryGamer];
            }
            return null;
        }

        /// <summary>
        /// Counts list entries only; a key adds nothing unless it is listed among its own subs.
        /// </summary>
        public int getTotalNetworkMapCount()
        {
            int totalCount = 0;
            foreach (KeyValuePair<NetGamer, List<NetGamer>> gamerRow in networkMap)
            {
                foreach (NetGamer cell in gamerRow.Value)
                {
                    totalCount++;
                }
            }
            return totalCount;
        }

        public List<NetGamer> GetPrims(bool omitSelf)
        {
            if (omitSelf == true)
            {
                // Returns the internal list itself; the other branch builds a new list of all
                // keys.
                return otherPrims;
            }

            return networkMap.Keys.ToList<NetGamer>();
        }

        public override string ToString() { return ToDebugString(); }

        public string ToDebugString()
        {
            String str = "";
            foreach (KeyValuePair<NetGamer, List<NetGamer>> gamerRow in networkMap)
            {
                str += gamerRow.Key.GamerName + Environment.NewLine;
                foreach (NetGamer cell in gamerRow.Value)
                {
                    str += "--->" + cell.GamerName + Environment.NewLine;
                }
            }
            return str;
        }

        /// <summary>
        /// Replaces the whole map. Rows without a colon and names that getNetGamer does not resolve
        /// are skipped, and a repeated key keeps its first row because Add ignores duplicates.
        /// </summary>
        public void SetFromEncodedStr(string netMapString)
        {
            otherPrims.Clear();
            networkMap.Clear();

            String[] rows = netMapString.Split("|".ToCharArray());
            foreach (String row in rows)
            {
                String[] keyValuePair = row.Split(":".ToCharArray());
                if (keyValuePair.Length < 2)
                {
                    continue;
                }
                String[] rawCells = keyValuePair[1].Split(",".ToCharArray());
                NetGamer key = NetworkMgr.getNetGamer(keyValuePair[0]);
                if (key == null)
                {
                    continue;
                }
                List<NetGamer> cells = new List<NetGamer>();
                foreach (String rawCell in rawCells)
                {
                    NetGamer cell = NetworkMgr.getNetGamer(rawCell);
                    if (cell != null)
                    {
                        cells.Add(cell);
                    }
                }
                Add(key, cells);
            }
        }

        public String GetEncodedStr()
        {
            String str = "";
            foreach (KeyValuePair<NetGamer, List<NetGamer>> gamerRow in networkMap)
            {
                str += gamerRow.Key.GamerName + ":";
                foreach (NetGamer cell in gamerRow.Value)
                {
                    str += cell.GamerName + ",";
                }
                // Removes the trailing comma after the last sub; later the trailing bar is removed
                // the same way.
                str = str.TrimEnd(",".ToCharArray());
                str += "|";
            }
            str = str.TrimEnd("|".ToCharArray());

            return str;
        }
    }
}
