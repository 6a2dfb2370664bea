/*
 * Reads transmission line entries from a binary file of fixed 40-byte slots into TxLineDBModel
 * objects. The first slot holds only a 32-bit modified-by-user value. Each later slot holds one
 * entry, which BinaryReader reads field by field in little-endian order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LANNENIA.Common.Helpers.TxLineDB
{
    public class TxLineRepository
    {
        /// <summary>
        /// An entry uses 32 of its slot's 40 bytes: a 2-byte type, four 4-byte floats, a 4-byte
        /// shape and a 10-byte name. Seeking to the start of every slot skips the remaining 8
        /// bytes.
        /// </summary>
        private const int RecordLength = 40;

        public List<TxLineDBModel> LoadTxLines(string filePath, out int modifiedByUser)
        {
            var models = new List<TxLineDBModel>();
            modifiedByUser = 0;
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("Database source not found.", filePath);
            }

            using (FileStream stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // If the file is empty
                if (reader.BaseStream.Length == 0)
                {
                    // An empty file gives an empty list with modifiedByUser left at 0. A file of 1
                    // to 3 bytes instead makes ReadInt32 below throw.
                    return models;
                }

                // Entries start at byte 40 and only whole slots are read. For example, a 130-byte
                // file gives entries at bytes 40 and 80, and the 10 bytes from 120 onward are
                // ignored.
                modifiedByUser = reader.ReadInt32();

                // Loop to read all available records
                for (long pos = RecordLength; pos + RecordLength <= reader.BaseStream.Length; pos += RecordLength)
                {
                    // Seek to the start of the record
                    reader.BaseStream.Seek(pos, SeekOrigin.Begin);

                    // Read TypeName
                    var typeBytes = reader.ReadBytes(2);
                    var typeName = Encoding.ASCII.GetString(typeBytes).Trim();

                    // Read TypeSize
                    var typeSize = reader.ReadSingle();

                    // Read DV
                    var dv = reader.ReadSingle();

                    // Read DH
                    var dh = reader.ReadSingle();

                    // Read Weight
                    var weight = reader.ReadSingle();

                    // Read Shape
                    var shape = reader.ReadInt32();

                    // Read Name
                    var nameBytes = reader.ReadBytes(10);
                    var name = Encoding.ASCII.GetString(nameBytes).Trim();

                    var model = new TxLineDBModel
                    {
                        TypeName = typeName,
                        TypeSize = typeSize,
                        DV = dv,
                        DH = dh,
                        Weight = weight,
                        Shape = shape,
                        Name = name
                    };
                    models.Add(model);
                }
            }
            return models;
        }
    }
}
