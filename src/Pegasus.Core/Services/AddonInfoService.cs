/*
 * Keeps a list of Addon records and a fixed table that maps aircraft type codes to ordered flap
 * detent labels, and turns a numeric flap position into the label for that position. The
 * constructor builds the type-code table first and then calls Initialize and Log, so both run with
 * the table already filled. GetFlapsName reads only the Addon passed to it, indexing its
 * FlapPositions array, while GetDefaultDetentNames looks up the built-in table by exact type code.
 * GetAddons hands out the service's own list, not a copy.
 */
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Models;

namespace Seltera.Pegasus.Services;

public partial class AddonInfoService : IAddonInfoService
    {
        /// <summary>
        /// Stored as the non-generic ILogger; the ILogger&lt;AddonInfoService&gt; the constructor
        /// receives converts to it implicitly.
        /// </summary>
        private readonly ILogger logger;
        /// <summary>
        /// Starts empty. readonly only fixes the reference, so the contents can still change,
        /// including through the instance that GetAddons returns.
        /// </summary>
        private readonly List<Addon> addons = [];
        /// <summary>
        /// Keys are type codes and values are detent labels in order, so index 0 is the first
        /// label; for "A320", index 4 is "FULL". The dictionary is created with new() and no
        /// comparer, so lookups are ordinal and case-sensitive. The collection initializer calls
        /// Add for each entry, so listing a code twice throws ArgumentException while the
        /// constructor runs.
        /// </summary>
        private readonly Dictionary<string, string[]> defaultFlaps;

        /// <summary>
        /// Steps run in this order: store the logger, fill defaultFlaps, then call Initialize, then
        /// call Log.
        /// </summary>
        public AddonInfoService(ILogger<AddonInfoService> logger)
        {
            this.logger = logger;
            // Initialize the default flaps for supported aircraft.
            defaultFlaps =
            new()
            {
                // Airbus Series
                { "A19N", ["0", "1", "2", "3", "FULL"] },
                { "A20N", ["0", "1", "2", "3", "FULL"] },
                { "A21N", ["0", "1", "2", "3", "FULL"] },
                { "A225", ["0", "2", "15", "25", "35"] },
                { "A306", ["0/0", "15/0", "15/15", "20/20", "30/40"] },
                { "A310", ["0/0", "15/0", "15/15", "20/20", "30/40"] },
                { "A319", ["0", "1", "2", "3", "FULL"] },
                { "A320", ["0", "1", "2", "3", "FULL"] },
                { "A321", ["0", "1", "2", "3", "FULL"] },
                { "A332", ["0", "1", "2", "3", "FULL"] },
                { "A333", ["0", "1", "2", "3", "FULL"] },
                { "A337", ["0", "1", "2", "3", "FULL"] },
                { "A338", ["0", "1", "2", "3", "FULL"] },
                { "A339", ["0", "1", "2", "3", "FULL"] },
                { "A342", ["0", "1", "2", "3", "FULL"] },
                { "A343", ["0", "1", "2", "3", "FULL"] },
                { "A345", ["0", "1", "2", "3", "FULL"] },
                { "A346", ["0", "1", "2", "3", "FULL"] },
                { "A359", ["0", "1", "2", "3", "FULL"] },
                { "A35K", ["0", "1", "2", "3", "FULL"] },
                { "A388", ["0", "1", "2", "3", "FULL"] },
                { "A3ST", ["0/0", "15/0", "15/15", "20/20", "30/40"] },
                { "A400", ["0", "1", "2", "3", "4", "FULL"] },

                // ATR Series
                { "AT43", [ "0", "15", "25", "35" ] },
                { "AT44", [ "0", "15", "25", "35" ] },
                { "AT45", [ "0", "15", "25", "35" ] },
                { "AT46", [ "0", "15", "25", "35" ] },
                { "AT76", [ "0", "15", "30" ] },

                // Boeing Series
                { "B350", [ "UP", "APPROACH", "DOWN" ] },
                { "B37M", ["0", "1", "2", "5", "10", "15", "25", "30", "40"] },
                { "B38M", ["0", "1", "2", "5", "10", "15", "25", "30", "40"] },
                { "B39M", ["0", "1", "2", "5", "10", "15", "25", "30", "40"] },
                { "B3XM", ["0", "1", "2", "5", "10", "15", "25", "30", "40"] },
                { "B461", [ "UP", "18", "24", "30", "33" ] }, // same as RJ70
                { "B462", [ "UP", "18", "24", "30", "33" ] }, // same as RJ85
                { "B463", [ "UP", "18", "24", "30", "33" ] },// same as RJ1H
                { "B722", [ "UP", "2", "5", "15", "20", "25", "30", "40" ] },
                { "B733", ["0", "1", "2", "5", "10", "15", "25", "30", "40"] },
                { "B734", ["0", "1", "2", "5", "10", "15", "25", "30", "40"] },
                { "B735", ["0", "1", "2", "5", "10", "15", "25", "30", "40"] },
                { "B736", ["0", "1", "2", "5", "10", "15", "25", "30", "40"] },
                { "B737", ["0", "1", "2", "5", "10", "15", "25", "30", "40"] },
                { "B738", ["0", "1", "2", "5", "10", "15", "25", "30", "40"] },
                { "B739", ["0", "1", "2", "5", "10", "15", "25", "30", "40"] },
                { "B742", [ "UP", "1", "5", "10", "20", "25", "30" ] },
                { "B744", [ "UP", "1", "5", "10", "20", "25", "30" ] },
                { "B748", [ "UP", "1", "5", "10", "20", "25", "30" ] },
                { "B752", [ "UP", "1", "5", "15", "20", "25", "30" ] },
                { "B753", [ "UP", "1", "5", "15", "20", "25", "30" ] },
                { "B762", [ "UP", "1", "5", "15", "20", "25", "30" ] },
                { "B763", [ "UP", "1", "5", "15", "20", "25", "30" ] },
                { "B772", [ "UP", "1", "5", "15", "20", "25", "30" ] },
                { "B773", [ "UP", "1", "5", "15", "20", "25", "30" ] },
                { "B77L", [ "UP", "1", "5", "15", "20", "25", "30" ] },
                { "B77W", [ "UP", "1", "5", "15", "20", "25", "30" ] },
                { "B788", [ "UP", "1", "5", "10", "15", "17", "18", "20", "25", "30" ] },
                { "B789", [ "UP", "1", "5", "10", "15", "17", "18", "20", "25", "30" ] },
                { "B78X", [ "UP", "1", "5", "10", "15", "17", "18", "20", "25", "30" ] },

                // Beechcraft Series
                { "BE36",  [ "UP", "APH", "DN" ] },  // BE36
                { "BE58",  [ "UP", "APH", "DN" ] },  // BE58
                { "BE9L",  [ "UP", "APPROACH", "DOWN" ] }, // BE9L

                // Cessna Series
                { "C152",  [ "0°", "10°", "20°", "30°" ] },
                { "C172",  [ "UP", "10", "20", "FULL" ] },
                { "C185",  [ "0°", "10°", "20°", "30°", "40°" ] },
                { "C208",  [ "UP", "TO/APR", "LAND" ] },
                { "C25C",  [ "0°", "15°", "35°" ] },
                { "C404",  [ "UP", "T.O. & APPR.", "LAND" ] },

                { "C700", [ "UP", "1", "2", "FULL" ] },
                { "C750", [ "UP", "SLAT", "5", "15", "FULL" ] },

                // Bombardier Challenger and CRJ Series
                { "CL60", [ "0", "20", "30", "45" ] },
                { "CRJ7", [ "0", "1", "8", "20", "30", "45" ] },
                { "CRJ9", [ "0", "1", "8", "20", "30", "45" ] },
                { "CRJX", [ "0", "1", "8", "20", "30", "45" ] },

                // Concorde
                { "CONC", [ "UP", "VIS/0°", "5°", "DOWN" ] },

                // Diamond Aircraft
                { "DA42", [ "UP", "APP", "LDG" ] },
                { "DA50", [ "UP", "T/O", "LDG" ] },
                { "DA62", [ "UP", "T/O", "LDG" ] },

                // Douglas Aircraft Company
                { "DC6", [ "UP", "10", "15", "20", "30", "40", "DOWN" ] },

                // Dehavilland Canada
                { "DHC4", ["0", "15", "20", "25", "30", "35", "40"] },
                { "DHC6", ["0", "10", "20", "30", "40"] },
                { "DH8D",  ["0", "5", "10", "15", "35"] },

                // Emabraer ERJ Series
                { "E145",  [ "0°", "9°", "18°", "22°", "45°" ] },
                { "E170",  [ "0", "1", "2", "3", "4", "5", "FULL" ] },
                { "E175",  [ "0", "1", "2", "3", "4", "5", "FULL" ] },
                { "E190",  [ "0", "1", "2", "3", "4", "5", "FULL" ] },
                { "E195",  [ "0", "1", "2", "3", "4", "5", "FULL" ] },
                { "E55P", [ "0", "1", "2", "3", "FULL" ] },
                { "EVIC", [ "UP", "T/O", "LAND" ] },

                { "FDCT", [ "12°", "0°", "15°", "30°", "35°" ] },

                { "HDJT", [ "UP", "TO/APPR", "LDG" ] },

                { "K100", [ "0°", "10°", "20°", "35°" ] },

                // Aero Vodochody L-39
                { "L39",   [ "UP", "T/O", "LDG" ] },
                { "L410",  [ "0", "18", "42" ] },

                // Learjet LJ Series
                { "LJ45", [ "UP", "8", "20", "DN" ] },

                // McDonnell-Dougal MD Series
                { "MD82", [ "UP", "0", "11", "15", "28", "40" ] },
                { "MD83", [ "UP", "0", "11", "15", "28", "40" ] },
                { "MD88", [ "UP", "0", "11", "15", "28", "40" ] },

                { "PA34", [ "0°", "10°", "25°", "40°" ] },

                // Pilatus Aircraft
                { "PC12",  [ "0°", "15°", "30°", "40°" ] },
                { "PC21",  [ "UP", "T/O", "LDG" ] },
                { "PC24", [ "0°", "8°", "15°", "35°" ] },

                { "RJ70",  [ "UP", "18", "24", "30", "33" ] },
                { "RJ85",  [ "UP", "18", "24", "30", "33" ] },
                { "RJ1H",  [ "UP", "18", "24", "30", "33" ] },

                // Cirrus Design
                { "S22T",  [ "UP", "50%", "100%" ] },

                // Saab 340
                { "SF34",  [ "0°", "7°", "15°", "20°", "35°" ] },

                // Cirrus Design
                { "SF50",  [ "UP", "50%", "100%" ] },

                // Tupolev Aircraft
                { "T154",  [ "0", "15", "30", "45" ] },
                
                // TBM 9
                { "TBM9",  [ "UP", "TO", "LDG" ] },

                { "YS11",  [ "UP", "10", "15", "20", "25", "DN" ] }
            };

    
            // defaultFlaps is assigned before this call, so Initialize and the Log call after it
            // both see the full table.
            Initialize();
            // Runs after Initialize, so it sees whatever state Initialize left behind.
            Log();
        }

        /// <summary>
        /// Returns all addons.
        /// </summary>
        /// <returns>All addons as a list</returns>
        public List<Addon> GetAddons()
        {
            // Returns the field itself, so a caller that adds or removes items changes the list
            // that every later caller sees.
            return addons;
        }

        /// <summary>
        /// Returns the corresponding flap text for the aircraft's flap. Input -1 to remove flap text.
        /// </summary>
        /// <param name="flapsPosition">Flap number</param>
        /// <param name="addon">Aircraft information</param>
        /// <returns></returns>
        public string? GetFlapsName(int? flapsPosition, Addon? addon)
        {
            // A null position means no flap value is set, so the method returns null before it
            // checks the addon at all.
            if (flapsPosition == null) return null; // Skip; no flaps set.
            // The null-conditional access covers both a null addon and an addon whose
            // FlapPositions is null.
            if (addon?.FlapPositions is null) return null;
            // The bounds check comes before indexing, so out-of-range input returns null instead
            // of throwing. For example, with FlapPositions ["0","1","2","3","FULL"], position 4
            // gives "FULL", position 5 fails the upper bound and -1 fails the lower bound, so both
            // fall through to null.
            if (flapsPosition >= 0 && flapsPosition < addon.FlapPositions.Length) return addon.FlapPositions[(int)flapsPosition]; 

            // Reached only for an out-of-range position. Callers get the same null as for missing
            // data, so they cannot tell the two cases apart.
            return null; // not found

        }

        /// <summary>
        /// Get the default detent names for aircraft with no defined flaps of any sort.
        /// </summary>
        /// <param name="aircraftType"></param>
        /// <returns></returns>
        private string[]? GetDefaultDetentNames(string aircraftType)
        {
            // GetValueOrDefault returns null when the code is absent, so an unknown or differently
            // cased code such as "a320" yields null rather than throwing. The returned array is
            // the one stored in the table, so changing its elements changes the defaults for every
            // later lookup.
            return defaultFlaps.GetValueOrDefault(aircraftType);
        }
    }
