/*
 * Holds one file entry's metadata. It is built either from a bare path, with Name taken from
 * RPK.I, or copied field by field from a PYE item.
 */
using System;
using System.Collections.Generic;
using ZALRELIN;

namespace A
{
    public class FSJ
    {
        public QYE FileType;
        public long Size;
        public string FullPath;
        public string Name;
        public string Description;
        public DateTime CreateTime;
        public DateTime ModifyTime;
        public DateTime AccessTime;

        /// <summary>
        /// Only FullPath and Name are set. Size stays 0 and the three times stay DateTime.MinValue.
        /// </summary>
        public FSJ(string path)
        {
            FullPath = path;
            Name = RPK.I(path);
        }

        public FSJ(PYE item)
        {
            Name = item.BE;
            FullPath = item.SG;
            FileType = item.UI;
            Size = item.GAB;
            Description = item.GZ;
            CreateTime = item.HZ;
            ModifyTime = item.IZ;
            AccessTime = item.JZ;
        }
    }
}
