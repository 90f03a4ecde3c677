/*
 * Holds the doctors a player owns, decks that map each candy color to one doctor id, and the ids
 * of newly gained doctors; Create empties these and sets up two decks.
 */
using System.Collections.Generic;
using dortelor.tech;
using Match3;

namespace GameServer
{
    public class DoctorsStateData
    {
        public hhDictionary<string, Doctor> Owned;
        public class Doctor
        {
            public string DoctorId;
            public CandyColor Color;
            public int Duplicates = 0;

            public int DoctorLevel = 1;
            public int PromotionLevel = 1;
            public int SkillLevel = 1;
        }

        public List<hhDictionary<CandyColor, string>> Decks;

        /// <summary>
        /// Create must run before any doctor is granted, because a grant appends here without
        /// creating the list.
        /// </summary>
        public List<string> NewDoctors;

        public int ActiveDeck;

        internal void Create(CommandContext context)
        {
            Owned = new hhDictionary<string, Doctor>();
            Decks = new List<hhDictionary<CandyColor, string>>()
            {
                new hhDictionary<CandyColor, string>(),
                new hhDictionary<CandyColor, string>(),
            };

            NewDoctors = new List<string>();
        }
    }
}
