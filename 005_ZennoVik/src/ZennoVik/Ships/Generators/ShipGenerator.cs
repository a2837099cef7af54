/*
 * Holds a named, ordered list of generator stages that builds a ship, and reads and writes itself
 * by reflection. During reading and writing, part and door rules are handled by serializers bound
 * to ShipRules.Player. GenerateShipInSteps returns a progress object that the caller advances.
 * GenerateShipInstantly runs that object to the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZennoVik.Ships.Generators;
using ZennoVik.Ships.Parts;
using Halfling;
using Halfling.IO;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Random;

namespace ZennoVik.Ships.Generators
{
    [ReflectiveSerializable(Explicit = true)]
    [DeserializeOnceAndSave]
    internal class ShipGenerator : IGenericSerializable
    {
        #region Properties

        public string ShipName { get; set; }

        /// <summary>
        /// Valid only with at least one stage; GenerateShipInSteps throws otherwise.
        /// </summary>
        public bool IsValid => this.Stages.Count > 0;

        [Serial(Optional = true)]
        public List<GeneratorStage> Stages { get; private set; } = new List<GeneratorStage>();

        #endregion

        #region Methods

        public ShipGenerator(GenericSerialReader reader, ProgressTracker pt)
        {
            // The reader is wrapped before the reflective read, so rule fields inside stages use
            // the player rule serializers. WriteTo wraps the writer with the same pair, keeping
            // the formats in step.
            reader = reader.GetReaderWithCustomDeserializers(
                new PartRulesReferenceSerializer(ShipRules.Player),
                new Parts.Doors.DoorRulesReferenceSerializer(ShipRules.Player));

            reader.ReflectiveRead(this);
        }

        public void WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
        {
            writer = writer.GetWriterWithCustomSerializers(
                new PartRulesReferenceSerializer(ShipRules.Player),
                new Parts.Doors.DoorRulesReferenceSerializer(ShipRules.Player));

            writer.ReflectiveWrite(this);
        }

        public GeneratorProgress GenerateShipInSteps(Ship ship, Rand rand, bool initializeToMax)
        {
            if (!this.IsValid)
                throw new InvalidOperationException("ShipGenerator is not valid.");

            return new GeneratorProgress(this, ship, rand, initializeToMax);
        }

        public void GenerateShipInstantly(Ship ship, Rand rand, bool initializeToMax)
        {
            this.GenerateShipInSteps(ship, rand, initializeToMax).GenerateToFinish();
        }

        public static string GetNameFromFilename(string filename)
        {
            filename = System.IO.Path.GetFileName(filename);

            // Strips the directory and a case-insensitive suffix, e.g. "ships/Scout.Generator.TXT"
            // gives "Scout"; names without the suffix are returned with only the directory
            // removed.
            if (filename.EndsWith(".generator.txt", StringComparison.OrdinalIgnoreCase))
                return filename.Substring(0, filename.Length - ".generator.txt".Length);

            return filename;
        }

        #endregion
    }
}
