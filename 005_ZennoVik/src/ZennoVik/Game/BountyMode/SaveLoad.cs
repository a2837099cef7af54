/*
 * Saves and restores Bounty objects. The writer stores the ID of the bounty's rules, then the
 * bounty's own data. The reader looks that ID up in the manager's bounty rules and builds the
 * Bounty from the same reader. Both accept only the exact Bounty type.
 */
using Halfling.Serialization.Generic;

namespace ZennoVik.Game.BountyMode
{
    class SaveGameBountySerializer :  IGenericSerializer
    {
        public bool CanWrite(System.Type type)
        {
            return (type == typeof (Bounty));
        }

        public void Write(GenericSerialWriter writer, object obj, System.Type type, Halfling.Serialization.ProgressTracker progressTracker)
        {
            var bounty = (Bounty) obj;

            writer.Write("RulesID",bounty.Rules.ID);
            bounty.WriteTo(writer);
        }
    }


    class LoadGameBountyDeserializer : IGenericDeserializer
    {
        private readonly BountyModeManager _bountyModeManager;
        public LoadGameBountyDeserializer(BountyModeManager bountyModeManager)
        {
            if(bountyModeManager == null) throw new System.ArgumentNullException("bountyModeManager");
            _bountyModeManager = bountyModeManager;
        }

        public bool CanRead(System.Type type)
        {
            return (type == typeof (Bounty));
        }

        public object Read(GenericSerialReader reader, System.Type type, Halfling.Serialization.ProgressTracker progressTracker)
        {
            var rulesID = reader.Read<string>("RulesID");
            // The manager supplied at construction is the only source of rules, so a saved ID must
            // still exist there.
            var rulesForTarget = _bountyModeManager.Rules.Bounties[rulesID];

            // Passing the reader lets Bounty read back the fields its WriteTo wrote.
            return new Bounty(rulesForTarget, _bountyModeManager, reader);
        }
    }
}
