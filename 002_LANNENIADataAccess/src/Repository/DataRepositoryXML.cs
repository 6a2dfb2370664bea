/*
 * Holds one file path for XML serialization with XmlSerializer. The two read methods return fixed
 * in-memory lists without touching the file: one panel and one mast material, each spanning
 * elevation 0 to 20. The two write methods serialize the given list to that single path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using LANNENIA.Core.Models;

namespace LANNENIA.DataAccess.Repository
{
    public class DataRepositoryXML
    {
        private string _filePath;

        public DataRepositoryXML(string filePath)
        {
            _filePath = filePath;
        }

        public List<PanelGeometry> ReadPanelGeometry()
        {
            var panelGeometries = new List<PanelGeometry>
            {
                new PanelGeometry
                {
                    Type = PanelType.A,
                    NumberLegs = 3,
                    SubDivide = 0,
                    ElevationBottom = 0,
                    ElevationTop = 20,
                    FaceWidthBottom = 12,
                    FaceWidthTop = 12,
                    PanelHeight = 4
                }
            };

            return panelGeometries;
        }

        public List<MastMaterial> ReadMastMaterials()
        {
            var airMast = new List<MastMaterial>
            {
                new MastMaterial
                {
                    ElevationBottom = 0,
                    ElevationTop = 20,
                    MaterialLegsID = 1,
                    MaterialDiagonalID = 2,
                    MaterialHorizontalID = 3

                }
            };
            return airMast;
        }

        public void WriteLadders(List<Ladder> ladders)
        {
            // Ladders and appurtenances go to the same path, so whichever is written last replaces
            // the other's content.
            WriteData(ladders);
        }

        public void WriteAppurtenances(List<DiscreteApp> appurtenances)
        {
            WriteData(appurtenances);
        }

        private T ReadData<T>()
        {
            if (!File.Exists(_filePath))
                return default;

            using (var fileStream = new FileStream(_filePath, FileMode.Open))
            {
                var serializer = new XmlSerializer(typeof(T));
                return (T)serializer.Deserialize(fileStream);
            }
        }

        private void WriteData<T>(T data)
        {
            // FileMode.Create creates the file or truncates an existing one. The serializer is
            // built for the concrete T, such as List<Ladder>, which determines the XML root
            // element.
            using (var fileStream = new FileStream(_filePath, FileMode.Create))
            {
                var serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(fileStream, data);
            }
        }
    }
}
