/*
 * Plain data shapes for an asset pack: a pack holds a list of assets, and each asset carries its
 * id, size, quality flag, MD5 bytes and a data buffer with an offset and length. The ToString
 * overrides only build a multi-line debug dump, and array and list values print through their own
 * ToString.
 */
using System.Collections.Generic;

namespace Tornelia.Stone.Resources.Internal
{
    internal class AssetPackPart
    {
        public List<Asset> Assets { get; set; }

        public class Asset
        {
            public uint Id { get; set; }
            public uint Size { get; set; }
            public uint QualityFlag { get; set; }
            public byte[] Md5 { get; set; }
            public byte[] Data { get; set; }
            /// <summary>
            /// DataOffset and DataLength are not part of the ToString output below.
            /// </summary>
            public int DataOffset { get; set; }
            public int DataLength { get; set; }

            public override string ToString()
            {
                return $"[{base.ToString()}]\n" +
                       $"{nameof(Id)}: {Id}\n" +
                       $"{nameof(Size)}: {Size}\n" +
                       $"{nameof(QualityFlag)}: {QualityFlag}\n" +
                       $"{nameof(Md5)}: {Md5}\n" +
                       $"{nameof(Data)}: {Data}\n";
            }
        }

        public override string ToString()
        {
            return $"[{base.ToString()}]\n" +
                   $"{nameof(Assets)}: {Assets}\n";
        }
    }
}
