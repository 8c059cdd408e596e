/*
 * Picks a random news headline that fits the player's current situation. GetTitle reads four
 * facts: wanted level, response weight or vehicle, map area and character model. It turns each
 * into one bit of a flag enum. Each stored headline holds a mask per fact, and CheckConditions
 * keeps only those whose masks contain all four parsed bits. One survivor is chosen through
 * RandomNumber, or an empty string comes back when none fit. The headline table is static and the
 * class never changes it after initialisation, so calls share no changing state.
 */
using GTA;
using GTA.Math;
using SixStar.Enums;
using TalleNia.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NewsHelicopter
{
    internal static class ContextualTextController
    {
        #region data
        /// <summary>
        /// One bit per wanted level from four to ten, plus one bit shared by every level of three
        /// or below; Any sets all eight, so a headline left at its default matches any level.
        /// </summary>
        [Flags]
        private enum WantedFlags
        {
            ThreeStarsBelow = 1 << 0,
            FourStars = 1 << 1,
            FiveStars = 1 << 2,
            SixStars = 1 << 3,
            SevenStars = 1 << 4,
            EightStars = 1 << 5,
            NineStars = 1 << 6,
            TenStars = 1 << 7,
            Any = ThreeStarsBelow | FourStars | FiveStars | SixStars | SevenStars | EightStars | NineStars | TenStars,
        }
        /// <summary>
        /// Describes how the player is travelling; ParseVehicleFlags yields exactly one of the
        /// first five bits, and every headline keeps the default Any mask here.
        /// </summary>
        [Flags]
        private enum VehicleFlags
        {
            Normal = 1 << 0,
            Armored = 1 << 1,
            Tank = 1 << 2,
            Police = 1 << 3,
            OnFoot = 1 << 4,
            Any = Normal | Armored | Tank | Police | OnFoot,
        }
        /// <summary>
        /// City and Countryside are group masks, so a headline set to City accepts any of the three
        /// city bits, while the parser itself only returns single bits or Any.
        /// </summary>
        [Flags]
        private enum LocationFlags
        {
            LosSantosCity = 1 << 0,
            DelPerroCity = 1 << 1,
            RockfordHillsCity = 1 << 2,
            City = LosSantosCity | DelPerroCity | RockfordHillsCity,
            LosSantosCounty = 1 << 3,
            BlaineCounty = 1 << 4,
            Countryside = LosSantosCounty | BlaineCounty,
            Highway = 1 << 5,
            Any = City | Countryside | Highway,
        }
        /// <summary>
        /// One bit per playable character; the parser returns Any for other models, and under
        /// HasFlag that matches only headlines that keep all three bits.
        /// </summary>
        [Flags]
        private enum CharacterFlags
        {
            Franklin = 1 << 0,
            Michael = 1 << 1,
            Trevor = 1 << 2,
            Any = Franklin | Michael | Trevor,
        }
        private enum ParamsType
        {
            Character,
            Vehicle,
            Jurisdiction,
            SuspectDescription,
        }
        /// <summary>
        /// A headline plus the conditions under which it may be shown; each mask starts at Any, so
        /// an entry only states the dimensions it restricts.
        /// </summary>
        private class ContextualString
        {
            public WantedFlags Wanted = WantedFlags.Any;
            public VehicleFlags Vehicle = VehicleFlags.Any;
            public LocationFlags Location = LocationFlags.Any;
            public CharacterFlags Character = CharacterFlags.Any;
            public List<int> ParamsOrder = new List<int>();
            public string Text = "";
        }

        /// <summary>
        /// Headline table keyed by integers 0 to 23; the key plays no part in selection, which
        /// filters on the values. Example: wanted level 5 in Del Perro matches entries 0 to 3, 6
        /// and 8 to 14. Entries 4, 5 and 7 drop out because they allow only LosSantosCity, and 18
        /// needs seven stars or more.
        /// </summary>
        private static readonly Dictionary<int, ContextualString> stringStorage = new()
        {
            //police
            {
                0,
                new ContextualString()
                {
                    Wanted = WantedFlags.ThreeStarsBelow | WantedFlags.FourStars | WantedFlags.FiveStars | WantedFlags.SixStars,
                    Text = "Police In Pursuit Of Armed Fugitive"
                }
            },
            {
                1,
                new ContextualString()
                {
                    Wanted = WantedFlags.ThreeStarsBelow | WantedFlags.FourStars | WantedFlags.FiveStars | WantedFlags.SixStars,
                    Text = "Police In Pursuit of Dangerous Suspect"
                }
            },
            {
                2,
                new ContextualString()
                {
                    Wanted = WantedFlags.ThreeStarsBelow | WantedFlags.FourStars | WantedFlags.FiveStars | WantedFlags.SixStars,
                    Text = "Police Chase Armed Fugitive"
                }
            },
            {
                3,
                new ContextualString()
                {
                    Wanted = WantedFlags.ThreeStarsBelow | WantedFlags.FourStars | WantedFlags.FiveStars | WantedFlags.SixStars,
                    Text = "Police Pursue Reckless Driver"
                }
            },
            {
                4,
                new ContextualString()
                {
                    Wanted = WantedFlags.ThreeStarsBelow | WantedFlags.FourStars | WantedFlags.FiveStars | WantedFlags.SixStars,
                    Location = LocationFlags.LosSantosCity,
                    Text = "LSPD In Pursuit Of Armed Suspect"
                }
            },
            {
                5,
                new ContextualString()
                {
                    Wanted = WantedFlags.ThreeStarsBelow | WantedFlags.FourStars | WantedFlags.FiveStars | WantedFlags.SixStars,
                    Location = LocationFlags.LosSantosCity,
                    Text = "LSPD Chase Reckless Criminal"
                }
            },
            {
                6,
                new ContextualString()
                {
                    Wanted = WantedFlags.ThreeStarsBelow | WantedFlags.FourStars | WantedFlags.FiveStars | WantedFlags.SixStars,
                    Text = "Dangerous Driver Terrorizes The Streets"
                }
            },
            {
                7,
                new ContextualString()
                {
                    Wanted = WantedFlags.ThreeStarsBelow | WantedFlags.FourStars | WantedFlags.FiveStars | WantedFlags.SixStars,
                    Location = LocationFlags.LosSantosCity,
                    Text = "LSPD Pursue Crazy Driver All Around LS"
                }
            },
            {
                8,
                new ContextualString()
                {
                    Wanted = WantedFlags.ThreeStarsBelow | WantedFlags.FourStars | WantedFlags.FiveStars | WantedFlags.SixStars,
                    Text = "Deranged Maniac On The Loose"
                }
            },
            {
                9,
                new ContextualString()
                {
                    Wanted = WantedFlags.FourStars | WantedFlags.FiveStars | WantedFlags.SixStars,
                    Text = "Specialist Teams Deployed To Apprehend Suspect"
                }
            },
            {
                10,
                new ContextualString()
                {
                    Wanted = WantedFlags.FourStars | WantedFlags.FiveStars | WantedFlags.SixStars,
                    Text = "Police Goes Weapons Free On Deranged Suspect"
                }
            },
            {
                11,
                new ContextualString()
                {
                    Wanted = WantedFlags.FourStars | WantedFlags.FiveStars | WantedFlags.SixStars,
                    Text = "SWAT Attempts To Take Down Unstable Criminal"
                }
            },
            //feds
            {
                12,
                new ContextualString()
                {
                    Wanted = WantedFlags.FiveStars | WantedFlags.SixStars | WantedFlags.SevenStars,
                    Text = "FIB Chase Suspected Terrorist"
                }
            },
            {
                13,
                new ContextualString()
                {
                    Wanted = WantedFlags.FiveStars | WantedFlags.SixStars | WantedFlags.SevenStars,
                    Text = "FIB Pursue Very Dangerous Criminal"
                }
            },
            {
                14,
                new ContextualString()
                {
                    Wanted = WantedFlags.FiveStars | WantedFlags.SixStars | WantedFlags.SevenStars,
                    Text = "Federal Agents Hunt Down Wanted Fugitive"
                }
            },
            {
                15,
                new ContextualString()
                {
                    Wanted = WantedFlags.SixStars | WantedFlags.SevenStars,
                    Text = "Federal Enforcement Attempt To Neutralize Armed Psycho"
                }
            },
            {
                16,
                new ContextualString()
                {
                    Wanted = WantedFlags.SixStars | WantedFlags.SevenStars,
                    Text = "N.O.O.S.E. Units Engage Deadly Threat"
                }
            },
            {
                17,
                new ContextualString()
                {
                    Wanted = WantedFlags.SixStars | WantedFlags.SevenStars,
                    Text = "Police Pursue Most Wanted Suspect In San Andreas"
                }
            },
            {
                18,
                new ContextualString()
                {
                    Wanted = WantedFlags.SevenStars | WantedFlags.EightStars | WantedFlags.NineStars | WantedFlags.TenStars,
                    Location = LocationFlags.City,
                    Text = "LS Turns Into Warzone As Army Hunts Down Terrorist"
                }
            },
            {
                19,
                new ContextualString()
                {
                    Wanted = WantedFlags.SevenStars | WantedFlags.EightStars | WantedFlags.NineStars | WantedFlags.TenStars,
                    Text = "San Andreas In State Of Emergency"
                }
            },
            {
                20,
                new ContextualString()
                {
                    Wanted = WantedFlags.SevenStars | WantedFlags.EightStars | WantedFlags.NineStars | WantedFlags.TenStars,
                    Text = "Man Hunt For Most Wanted Criminal In The US"
                }
            },
            {
                21,
                new ContextualString()
                {
                    Wanted = WantedFlags.SevenStars | WantedFlags.EightStars | WantedFlags.NineStars | WantedFlags.TenStars,
                    Text = "National Guard Hunts Down Armed Terrorist"
                }
            },
            {
                22,
                new ContextualString()
                {
                    Wanted = WantedFlags.SevenStars | WantedFlags.EightStars | WantedFlags.NineStars | WantedFlags.TenStars,
                    Text = "United States Under Terrorist Attack"
                }
            },
            {
                23,
                new ContextualString()
                {
                    Wanted = WantedFlags.SevenStars | WantedFlags.EightStars | WantedFlags.NineStars | WantedFlags.TenStars,
                    Text = "Armed Lunatic Terrorizes San Andreas"
                }
            },
        };
        #endregion

        /// <summary>
        /// Maps the wanted level read from Me to one bit; levels 4 through 10 get their own bit,
        /// and every other value, including 0 and anything above 10, falls to ThreeStarsBelow.
        /// </summary>
        private static WantedFlags ParseWantedFlags()
        {
            switch (Me.WantedLevel)
            {
                case 4:
                    return WantedFlags.FourStars;
                case 5:
                    return WantedFlags.FiveStars;
                case 6:
                    return WantedFlags.SixStars;
                case 7:
                    return WantedFlags.SevenStars;
                case 8:
                    return WantedFlags.EightStars;
                case 9:
                    return WantedFlags.NineStars;
                case 10:
                    return WantedFlags.TenStars;
                default:
                    return WantedFlags.ThreeStarsBelow;
            }
        }
        /// <summary>
        /// Casts the ped's model to PedHash and matches the three story characters; any other model
        /// gives Any.
        /// </summary>
        private static CharacterFlags ParseCharacterFlags(Ped playerPed)
        {
            switch ((PedHash)playerPed.Model)
            {
                case PedHash.Michael:
                    return CharacterFlags.Michael;
                case PedHash.Franklin:
                    return CharacterFlags.Franklin;
                case PedHash.Trevor:
                    return CharacterFlags.Trevor;
                default:
                    return CharacterFlags.Any;
            }
        }
        /// <summary>
        /// Order decides the result when several tests hold: an armored response weight wins over a
        /// tank weight, and both win over the vehicle checks.
        /// </summary>
        private static VehicleFlags ParseVehicleFlags(Ped playerPed, Vector3 playerPosition)
        {
            var responseFlags = SixStarResponse.GetResponseFlags(playerPosition, playerPed);
            if (responseFlags.Weight.HasFlag(ResponseWeight.Armored))
                return VehicleFlags.Armored;
            if (responseFlags.Weight.HasFlag(ResponseWeight.Tank))
                return VehicleFlags.Tank;
            // Tested before IsSittingInVehicle, so a player who passes both checks gets Police
            // rather than Normal.
            if (playerPed.IsInPoliceVehicle)
                return VehicleFlags.Police;
            if (playerPed.IsSittingInVehicle())
                return VehicleFlags.Normal;
            return VehicleFlags.OnFoot;
        }
        private static LocationFlags ParseLocationFlags(Ped playerPed, Vector3 playerPosition)
        {
            // Lower-cases the area name from SixStarResponse so matching ignores case; several
            // districts collapse into LosSantosCity, and lscounty_rural joins lscounty.
            switch (SixStarResponse.GetResponseGeography(playerPosition, playerPed).ToLower())
            {
                case "city":
                    return LocationFlags.LosSantosCity;
                case "delperro":
                    return LocationFlags.DelPerroCity;
                case "rockfordhills":
                    return LocationFlags.RockfordHillsCity;
                case "pillboxhill":
                    return LocationFlags.LosSantosCity;
                case "downtown":
                    return LocationFlags.LosSantosCity;
                case "portauthority":
                    return LocationFlags.LosSantosCity;
                case "airport":
                    return LocationFlags.LosSantosCity;
                case "lscounty":
                    return LocationFlags.LosSantosCounty;
                case "lscounty_rural":
                    return LocationFlags.LosSantosCounty;
                case "blainecounty":
                    return LocationFlags.BlaineCounty;
                case "highway":
                    return LocationFlags.Highway;
                // An unknown area gives Any, and HasFlag then demands every location bit, so
                // headlines limited to the city are excluded while unrestricted ones still match.
                default:
                    return LocationFlags.Any;
            }
        }
        /// <summary>
        /// Enum.HasFlag is true when every bit of the parsed value is set in the headline's mask;
        /// for a single parsed bit that means the mask includes it, and for a parsed Any it means
        /// the mask is Any too.
        /// </summary>
        private static bool CheckConditions(ContextualString context, WantedFlags wantedFlag, VehicleFlags vehicleFlag, LocationFlags locationFlag, CharacterFlags characterFlag)
        {
            return context.Wanted.HasFlag(wantedFlag) &&
                context.Vehicle.HasFlag(vehicleFlag) &&
                context.Location.HasFlag(locationFlag) &&
                context.Character.HasFlag(characterFlag);
        }
        /// <summary>
        /// Builds fresh flags on every call, so the same situation can produce different headlines
        /// across calls; callers receive an empty string rather than null when no headline fits.
        /// </summary>
        public static string GetTitle(Ped playerPed, Vector3 playerPosition)
        {
            var wantedFlag = ParseWantedFlags();
            var vehicleFlag = ParseVehicleFlags(playerPed, playerPosition);
            var locationFlag = ParseLocationFlags(playerPed, playerPosition);
            var characterFlag = ParseCharacterFlags(playerPed);

            // ToList materialises the matches, so the count check and the indexed pick below work
            // on the same list.
            var contextStrings = stringStorage.Where(
                entry => CheckConditions(entry.Value, wantedFlag, vehicleFlag, locationFlag, characterFlag)).ToList();

            // This guard keeps the random pick from running on an empty list.
            if (contextStrings.Count == 0)
            {
                return "";
            }

            // The index comes from RandomNumber.Get with bounds 0 and the match count; ElementAt
            // then reads that position of the filtered list.
            var randIndex = RandomNumber.Get(0, contextStrings.Count);
            return contextStrings.ElementAt(randIndex).Value.Text;
        }
    }
}
