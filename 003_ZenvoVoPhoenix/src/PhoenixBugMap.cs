/*
 * Decides whether a unit, identified by its Revlev, supports particular firmware features. Each
 * public Supports method returns false for a null revlev and derives a Specials value from the
 * revision's text through GetSpecial. It then looks that value up in its own static table and
 * returns true only when a threshold exists for it and that threshold is less than or equal to the
 * revlev, so an absent key means no support. SupportsLayout inverts the pattern: its tables list
 * the models and specials that lose coin or note layouts. SupportCalCheck uses a fixed revision
 * for every special except U34. The tables are built once and only read, so the methods share no
 * changing state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenvoVo.Core;
using ZenvoVo.Phoenix.GamingTicket;
using static ZenvoVo.Phoenix.GamingTicket.GamingTicketTypes;

namespace ZenvoVo.Phoenix
{
    /// <summary>
    /// Every threshold check relies on Revlev's own &lt;= and &gt;= operators. A table entry of
    /// Revlev(1, 6) admits exactly the revisions that those operators rank at or above it.
    /// </summary>
    public static class PhoenixBugMap
    {
        //These Dictionaries represent Minimum levels for certain functions,
        //if there is no key there for a special or model then that means 
        //that there is not supported yet in the PhxLib

        private static readonly Dictionary<Specials, Revlev> RTCFixLevel
            = new Dictionary<Specials, Revlev>()
                  {
                      { Specials.Base, new Revlev(1, 17) },
                      { Specials.S16, new Revlev(1, 6) },
                      { Specials.S23, new Revlev(1, 5) },
                      { Specials.S25, new Revlev(1, 0) },
                  };

        /// <summary>
        /// Read only by SupportSerialNumberGetSet. It repeats RTCFixLevel's four entries with the
        /// same thresholds and adds seven more specials, so serial get/set reaches devices that the
        /// RTC check rejects.
        /// </summary>
        private static readonly Dictionary<Specials, Revlev> SnGetSetLevel
            = new Dictionary<Specials, Revlev>()
                  {
                      { Specials.Base, new Revlev(1, 17) },
                      { Specials.S16, new Revlev(1, 6) },
                      { Specials.S23, new Revlev(1, 5) },
                      { Specials.S25, new Revlev(1, 0) },
                      { Specials.U23, new Revlev(1, 0) },
                      { Specials.Universal, new Revlev(1, 0) },
                      { Specials.S08, new Revlev(1, 13) },
                      { Specials.PIN, new Revlev(1, 9) },
                      { Specials.SEN2, new Revlev(1, 0) },
                      { Specials.U33, new Revlev(1, 0) },
                      { Specials.U34, new Revlev(1, 0) },
                  };

        /// <summary>
        /// Read by SupportDoubleHeightGetSet. Base has no entry, so a revision that resolves to
        /// Base never reports double-height support, however high it is.
        /// </summary>
        private static readonly Dictionary<Specials, Revlev> GlobalDoubleHeightLevel
            = new Dictionary<Specials, Revlev>()
                  {
                      { Specials.Universal,new Revlev(1,2) },
                      { Specials.U23,new Revlev(1,12)},
                      { Specials.SEN2, new Revlev(1,0) },
                      { Specials.U33, new Revlev(1,0) },
                      { Specials.U34, new Revlev(1,0) },
                   };

        /// <summary>
        /// Unlike the Specials tables, this one is keyed by PhoenixModels and has the opposite
        /// meaning. In SupportsLayout a match disables the coin layout once revlev reaches the
        /// parameterless Revlev stored here.
        /// </summary>
        private static readonly Dictionary<PhoenixModels, Revlev> ModelNoCoinLayoutSupport
            = new Dictionary<PhoenixModels, Revlev>()
                  {
                      { PhoenixModels.Pin, new Revlev() },
                      { PhoenixModels.S11Pin, new Revlev() },
                  };

        /// <summary>
        /// Has the same entries as the coin table but is read only for Note tickets. Editing one
        /// table leaves the other layout's behaviour unchanged.
        /// </summary>
        private static readonly Dictionary<PhoenixModels, Revlev> ModelNoNoteLayoutSupport
            = new Dictionary<PhoenixModels, Revlev>()
                  {
                      { PhoenixModels.Pin, new Revlev() },
                      { PhoenixModels.S11Pin, new Revlev() },
                  };

        /// <summary>
        /// Blocks the coin layout by special rather than by model. SupportsLayout checks it after
        /// the model table, and either table on its own is enough to return false.
        /// </summary>
        private static readonly Dictionary<Specials, Revlev> SpecialNoCoinLayoutSupport
            = new Dictionary<Specials, Revlev>()
                  {
                      { Specials.S25, new Revlev() },
                      { Specials.S11, new Revlev() },
                      { Specials.S16, new Revlev() },
                  };

        /// <summary>
        /// The note counterpart of SpecialNoCoinLayoutSupport, read only in the Note branch of
        /// SupportsLayout.
        /// </summary>
        private static readonly Dictionary<Specials, Revlev> SpecialNoNoteLayoutSupport
            = new Dictionary<Specials, Revlev>()
                  {
                      { Specials.S25, new Revlev() },
                      { Specials.S11, new Revlev() },
                      { Specials.S16, new Revlev() },
                  };

        /// <summary>
        /// Read by SupportsBurnInMonitoring. Base and the S-series specials have no entry and
        /// therefore always get false.
        /// </summary>
        private static readonly Dictionary<Specials, Revlev> BurnInMonitoringSupport
            = new Dictionary<Specials, Revlev>()
                  {
                      // Universal is U11
                      { Specials.Universal, new Revlev(1, 4) },
                      { Specials.U23, new Revlev(1, 6) },
                      { Specials.SEN2, new Revlev(1, 0) },
                      { Specials.U33, new Revlev(1, 0) },
                      { Specials.U34, new Revlev(1, 0) },
                  };

        /// <summary>
        /// Holds the same entries as BurnInMonitoringSupport but is kept as a separate table.
        /// Changing a threshold here affects only SupportsWhitespaceTruncation.
        /// </summary>
        private static readonly Dictionary<Specials, Revlev> WhitespaceTruncationSupport
            = new Dictionary<Specials, Revlev>()
                  {
                      // Universal is U11
                      { Specials.Universal, new Revlev(1, 4) },
                      { Specials.U23, new Revlev(1, 6) },
                      { Specials.SEN2, new Revlev(1, 0) },
                      { Specials.U33, new Revlev(1, 0) },
                      { Specials.U34, new Revlev(1, 0) },
                  };
        
        /// <summary>
        /// U31 is the only key, so SupportsIncrementalPayout returns false for every other special.
        /// </summary>
        private static readonly Dictionary<Specials, Revlev> IncrementalPayoutSupport
            = new Dictionary<Specials, Revlev>()
                  {
                      { Specials.U31, new Revlev(1, 0) },
                  };

        /// <summary>
        /// SEN2 needs at least Revlev(1, 2) here, while U33 and U34 are admitted from Revlev(1, 0).
        /// </summary>
        private static readonly Dictionary<Specials, Revlev> SentryPayoutConfigParsingSupport
            = new Dictionary<Specials, Revlev>()
                  {
                      { Specials.SEN2, new Revlev(1, 2) },
                      { Specials.U33, new Revlev(1, 0) },
                      { Specials.U34, new Revlev(1, 0) },
                  };

        /// <summary>
        /// Read before the calibration number is written. U23 needs Revlev(1, 20) and SEN2 needs
        /// Revlev(1, 7).
        /// </summary>
        private static readonly Dictionary<Specials, Revlev> SetCalibrationNumberSupport
            = new Dictionary<Specials, Revlev>()
                  {
                      { Specials.U23, new Revlev(1, 20) },
                      { Specials.SEN2, new Revlev(1, 7) },
                      { Specials.U33, new Revlev(1, 0) },
                      { Specials.U34, new Revlev(1, 0) },
                  };

        /// <summary>
        /// Only SEN2, U33 and U34 are listed, so Bluebird mode is unavailable to every other
        /// special.
        /// </summary>
        private static readonly Dictionary<Specials, Revlev> BluebirdModeSupport
            = new Dictionary<Specials, Revlev>()
                  {
                      { Specials.SEN2, new Revlev(1, 8) },
                      { Specials.U33, new Revlev(1, 0) },
                      { Specials.U34, new Revlev(1, 0) },
                  };

        /// <summary>
        /// SEN2 needs Revlev(1, 14). The same threshold appears in SentryDigitsSupport,
        /// DipSwitchOverrideSupport and TwentyFourHourClockSupport, each of which is read by its
        /// own method.
        /// </summary>
        private static readonly Dictionary<Specials, Revlev> ShiftModeSupport
            = new Dictionary<Specials, Revlev>()
                  {
                      { Specials.SEN2, new Revlev(1, 14) },
                      { Specials.U33, new Revlev(1, 0) },
                      { Specials.U34, new Revlev(1, 0) },
                  };

        /// <summary>
        /// Read by SupportsSentryDigits, with the same three keys as ShiftModeSupport.
        /// </summary>
        private static readonly Dictionary<Specials, Revlev> SentryDigitsSupport
            = new Dictionary<Specials, Revlev>()
                  {
                      { Specials.SEN2, new Revlev(1, 14) },
                      { Specials.U33, new Revlev(1, 0) },
                      { Specials.U34, new Revlev(1, 0) },
                  };

        /// <summary>
        /// Read by SupportsDipSwitchOverride. A special without an entry gets false.
        /// </summary>
        private static readonly Dictionary<Specials, Revlev> DipSwitchOverrideSupport
            = new Dictionary<Specials, Revlev>()
                  {
                      { Specials.SEN2, new Revlev(1, 14) },
                      { Specials.U33, new Revlev(1, 0) },
                      { Specials.U34, new Revlev(1, 0) },
                  };

        /// <summary>
        /// This is the only Sentry-era table that also lists Base, which passes from Revlev(1, 20).
        /// </summary>
        private static readonly Dictionary<Specials, Revlev> TwentyFourHourClockSupport
            = new Dictionary<Specials, Revlev>()
                  {
                      { Specials.SEN2, new Revlev(1, 14) },
                      { Specials.Base, new Revlev(1,20) },
                      { Specials.U33, new Revlev(1, 0) },
                      { Specials.U34, new Revlev(1, 0) },
                  };

        /// <summary>
        /// SEN2 needs Revlev(1, 15), one step above the 1.14 feature group.
        /// </summary>
        private static readonly Dictionary<Specials, Revlev> SentryConfig2Support
            = new Dictionary<Specials, Revlev>()
                  {
                      { Specials.SEN2, new Revlev(1, 15) },
                      { Specials.U33, new Revlev(1, 0) },
                      { Specials.U34, new Revlev(1, 0) },
                  };
        
        /// <summary>
        /// Only U33 and U34 are listed. SEN2 has no entry and so never reports this keyword.
        /// </summary>
        private static readonly Dictionary<Specials, Revlev> BanillaPreSentryKeywordSupport
            = new Dictionary<Specials, Revlev>()
                  {
                      { Specials.U33, new Revlev(1, 0) },
                      { Specials.U34, new Revlev(1, 0) },
                  };

        /// <summary>
        /// U33 has no entry here, so U33 never reports minute-resolution timestamps. U34 needs
        /// Revlev(1, 3).
        /// </summary>
        private static readonly Dictionary<Specials, Revlev> MinuteResolutionTimestampSupport
            = new Dictionary<Specials, Revlev>()
                  {
                      { Specials.SEN2, new Revlev(1, 18) },
                      { Specials.U34, new Revlev(1, 3) },
                  };

        /// <summary>
        /// SEN2 is the single key, with a threshold of Revlev(1, 19).
        /// </summary>
        private static readonly Dictionary<Specials, Revlev> SentryConfig2DupesSupport
            = new Dictionary<Specials, Revlev>()
                  {
                      { Specials.SEN2, new Revlev(1, 19) },
                  };

        /// <summary>
        /// SEN2 is the single key, with a threshold of Revlev(1, 22).
        /// </summary>
        private static readonly Dictionary<Specials, Revlev> ReadEscPosOptionsSupport
            = new Dictionary<Specials, Revlev>()
                  {
                      { Specials.SEN2, new Revlev(1, 22) },
                  };

        /// <summary>
        /// U34 is the single key. SupportsBanillaSNLock returns false for every other special.
        /// </summary>
        private static readonly Dictionary<Specials, Revlev> BanillaSNLock
            = new Dictionary<Specials, Revlev>()
                  {
                      { Specials.U34, new Revlev(1, 3) },
                  };

        /// <summary>
        /// SupportCalCheck consults this table only when the special is U34. Every other special is
        /// judged against a fixed revision instead.
        /// </summary>
        private static readonly Dictionary<Specials, Revlev> CalCheck
            = new Dictionary<Specials, Revlev>()
                  {
                      { Specials.U34, new Revlev(1, 3) },
                  };



        /// <summary>
        /// For Coin and Note, returns false as soon as either the model table or the special table
        /// holds a threshold at or below revlev; otherwise it returns true. Payout returns true
        /// without consulting any table. Any other ticket type throws ArgumentOutOfRangeException.
        /// </summary>
        internal static bool SupportsLayout(GamingTicketTypes ticketType, PhoenixModels model, Revlev revlev)
        {
            // This guard must come before GetSpecial, because GetSpecial calls revlev.ToString()
            // and would throw on null. As a result, even a Payout ticket gets false for a null
            // revlev.
            if (revlev is null)
            {
                return false; // seriously? how did this happen?
            }
            
            // The special is derived once and shared by both the Coin and Note branches.
            var special = GetSpecial(revlev);
            switch (ticketType)
            {
                case Coin:
                    {
                        if (ModelNoCoinLayoutSupport != null)
                        {
                            // Dictionary keys are unique, so Where yields at most one threshold.
                            // Any over an empty sequence is false, which means an unlisted model
                            // never blocks the layout.
                            if (ModelNoCoinLayoutSupport.Where(x => x.Key == model).Select(x => x.Value).Any(x => x <= revlev))
                            {
                                return false;
                            }
                        }

                        if (SpecialNoCoinLayoutSupport != null)
                        {
                            // The special table is checked only after the model table, so a model
                            // that blocks returns early. Either match is enough to refuse the
                            // layout.
                            if (SpecialNoCoinLayoutSupport.Where(x => x.Key == special).Select(x => x.Value).Any(x => x <= revlev))
                            {
                                return false;
                            }
                        }

                        return true;
                    }
                // This branch mirrors the Coin branch, but uses the note tables.
                case Note:
                                            {
                        if (ModelNoNoteLayoutSupport != null)
                        {
                            if (ModelNoNoteLayoutSupport.Where(x => x.Key == model).Select(x => x.Value).Any(x => x <= revlev))
                            {
                                return false;
                            }
                        }

                        if (SpecialNoNoteLayoutSupport != null)
                        {
                            if (SpecialNoNoteLayoutSupport.Where(x => x.Key == special).Select(x => x.Value).Any(x => x <= revlev))
                            {
                                return false;
                            }
                        }

                        return true;
                    }
                // Payout layouts have no blocking tables, so any non-null revlev is accepted.
                case Payout:
                {
                        return true;
                }
                // Reached by any GamingTicketTypes value other than Coin, Note or Payout.
                default:
                    {
                        throw new ArgumentOutOfRangeException(nameof(ticketType), ticketType, null);
                    }
            }
        }

        /// <summary>
        /// When reading RTC fails to read messages with garbage data 
        /// Detect and return null for timestamp if so
        /// </summary>
        /// <param name="revlev"></param>
        /// <returns></returns>
        public static bool SupportsRTCRead(Revlev revlev)
        {
            if (revlev is null)
            {
                return false; // seriously? how did this happen?
            }

            // The special decides which table row applies. A revision resolving to a special
            // outside the four RTC entries, such as SEN2, gets false.
            var spc = GetSpecial(revlev);

            // Any over the filtered rows compares the single threshold with revlev. For example,
            // an S16 revision ranked at or above Revlev(1, 6) returns true.
            return RTCFixLevel != null
                   && RTCFixLevel.Where(x => x.Key == spc).Select(x => x.Value).Any(x => x <= revlev);
        }

        public static bool SupportSerialNumberGetSet(Revlev revlev)
        {
            if (revlev is null)
            {
                return false; // seriously? how did this happen?
            }

            var spc = GetSpecial(revlev);

            // For example, a revision resolving to S08 passes only from Revlev(1, 13), and one
            // resolving to PIN passes from Revlev(1, 9).
            return SnGetSetLevel.Where(x => x.Key == spc).Select(x => x.Value).Any(x => x <= revlev);
        }

        public static bool SupportDoubleHeightGetSet(Revlev revlev)
        {
            if (revlev is null)
            {
                return false; // seriously? how did this happen?
            }

            var spc = GetSpecial(revlev);

            // A Universal revision passes from Revlev(1, 2), while U23 needs Revlev(1, 12).
            return GlobalDoubleHeightLevel.Where(x => x.Key == spc).Select(x => x.Value).Any(x => x <= revlev);
        }

        /// <summary>
        /// This function tells you whether the hardware in question has been found to
        /// support burn-in monitoring.
        /// </summary>
        /// <param name="revlev"></param>
        /// <returns></returns>
        public static bool SupportsBurnInMonitoring(Revlev revlev)
        {
            if (revlev is null)
            {
                return false; // seriously? how did this happen?
            }

            var spc = GetSpecial(revlev);

            // A U23 revision passes from Revlev(1, 6), and Universal from Revlev(1, 4).
            return BurnInMonitoringSupport.Where(x => x.Key == spc)
                                          .Select(x => x.Value)
                                          .Any(x => x <= revlev);
        }

        /// <summary>
        /// This function tells you whether the hardware in question has been found to
        /// support whitespace truncation
        /// </summary>
        /// <param name="revlev"></param>
        /// <returns></returns>
        public static bool SupportsWhitespaceTruncation(Revlev revlev)
        {
            if (revlev is null)
            {
                return false; // seriously? how did this happen?
            }

            var spc = GetSpecial(revlev);

            return WhitespaceTruncationSupport.Where(x => x.Key == spc)
                                              .Select(x => x.Value)
                                              .Any(x => x <= revlev);
        }

        /// <summary>
        /// Tells whether the hardware in question accepts incremental payout updates,
        /// which contain just the changes necessary to bring the live data into
        /// agreement with the expected data.
        /// </summary>
        /// <param name="revlev"></param>
        /// <returns></returns>
        public static bool SupportsIncrementalPayout(Revlev revlev)
        {
            if (revlev is null)
            {
                return false; // seriously? how did this happen?
            }

            var spc = GetSpecial(revlev);

            // Because only U31 is keyed, this returns true only when GetSpecial finds U31 in the
            // revision text and the revision is at or above Revlev(1, 0).
            return IncrementalPayoutSupport.Where(x => x.Key == spc)
                                           .Select(x => x.Value)
                                           .Any(x => x <= revlev);
        }

        public static bool SupportsSentryPayoutConfigParsing(Revlev revlev)
        {
            if (revlev is null)
            {
                return false; // seriously? how did this happen?
            }

            var spc = GetSpecial(revlev);

            return SentryPayoutConfigParsingSupport.Where(x => x.Key == spc)
                                                   .Select(x => x.Value)
                                                   .Any(x => x <= revlev);
        }

        /// <summary>
        /// Some Sentries don't have calibration number support so we must ask
        /// before we attempt to write it in the Sentry configuration
        /// Or it will return verification error
        /// </summary>
        /// <param name="revlev"></param>
        /// <returns></returns>
        public static bool SupportsSetCalibrationNumber(Revlev revlev)
        {
            if (revlev is null)
            {
                return false; // seriously? how did this happen?
            }

            var spc = GetSpecial(revlev);

            // A U23 device below Revlev(1, 20) gets false here, so callers skip writing the
            // calibration number.
            return SetCalibrationNumberSupport.Where(x => x.Key == spc)
                                              .Select(x => x.Value)
                                              .Any(x => x <= revlev);
        }

        /// <summary>
        /// This function tells you whether the hardware in question has been found to support Bluebird Mode
        /// </summary>
        /// <param name="revlev"></param>
        /// <returns></returns>
        public static bool SupportsBluebirdMode(Revlev revlev)
        {
            if (revlev is null)
            {
                return false; // seriously? how did this happen?
            }

            var spc = GetSpecial(revlev);

            return BluebirdModeSupport.Where(x => x.Key == spc)
                                      .Select(x => x.Value)
                                      .Any(x => x <= revlev);
        }

        /// <summary>
        /// Some printers don't have printer mode for shifting (manually calling shift
        /// rather than using MODE SHIFT) so we must ask before we attempt to use it
        /// </summary>
        /// <param name="revlev"></param>
        /// <returns></returns>
        public static bool SupportsShiftMode(Revlev revlev)
        {
            if (revlev is null)
            {
                return false; // seriously? how did this happen?
            }

            var spc = GetSpecial(revlev);

            // SEN2 passes from Revlev(1, 14). U33 and U34 pass from Revlev(1, 0).
            return ShiftModeSupport.Where(x => x.Key == spc).Select(x => x.Value).Any(x => x <= revlev);
        }

        /// <summary>
        /// This function tells you whether the device in question can accept the Sentry digits parameter
        /// </summary>
        /// <param name="revlev"></param>
        /// <returns></returns>
        public static bool SupportsSentryDigits(Revlev revlev)
        {
            if (revlev is null)
            {
                return false; // seriously? how did this happen?
            }

            var spc = GetSpecial(revlev);

            return SentryDigitsSupport.Where(x => x.Key == spc).Select(x => x.Value).Any(x => x <= revlev);
        }

        public static bool SupportsDipSwitchOverride(Revlev revlev)
        {
            if (revlev is null)
            {
                return false; // seriously? how did this happen?
            }

            var spc = GetSpecial(revlev);

            return DipSwitchOverrideSupport.Where(x => x.Key == spc)
                                           .Select(x => x.Value)
                                           .Any(x => x <= revlev);
        }

        public static bool SupportsTwentyFourHourClock(Revlev revlev)
        {
            if (revlev is null)
            {
                return false; // seriously? how did this happen?
            }

            var spc = GetSpecial(revlev);

            // A revision resolving to Base passes only from Revlev(1, 20), while SEN2 passes from
            // Revlev(1, 14).
            return TwentyFourHourClockSupport.Where(x => x.Key == spc)
                                             .Select(x => x.Value)
                                             .Any(x => x <= revlev);
        }

        public static bool SupportsSentryConfig2(Revlev revlev)
        {
            if (revlev is null)
            {
                return false; // seriously? how did this happen?
            }

            var spc = GetSpecial(revlev);

            return SentryConfig2Support.Where(x => x.Key == spc)
                                       .Select(x => x.Value)
                                       .Any(x => x <= revlev);
        }

        public static bool SupportsSentryDupesConfig2(Revlev revlev)
        {
            if (revlev is null)
            {
                return false; // seriously? how did this happen?
            }

            var spc = GetSpecial(revlev);

            // Only a SEN2 revision at or above Revlev(1, 19) returns true.
            return SentryConfig2DupesSupport.Where(x => x.Key == spc)
                                            .Select(x => x.Value)
                                            .Any(x => x <= revlev);
        }

        public static bool SupportsBanillaPreSentryKeyword(Revlev revlev)
        {
            if (revlev is null)
            {
                return false; // seriously? how did this happen?
            }

            var spc = GetSpecial(revlev);

            return BanillaPreSentryKeywordSupport.Where(x => x.Key == spc)
                                                 .Select(x => x.Value)
                                                 .Any(x => x <= revlev);
        }

        public static bool SupportsMinuteResolutionTimestamp(Revlev revlev)
        {
            if (revlev is null)
            {
                return false; // seriously? how did this happen?
            }

            var spc = GetSpecial(revlev);

            // For example, a U34 revision below Revlev(1, 3) gets false, and any U33 revision gets
            // false.
            return MinuteResolutionTimestampSupport.Where(x => x.Key == spc)
                                                   .Select(x => x.Value)
                                                   .Any(x => x <= revlev);
        }

        public static bool SupportsReadingEscPosOptions(Revlev revlev)
        {
            if (revlev is null)
            {
                return false; // seriously? how did this happen?
            }

            var spc = GetSpecial(revlev);

            // Only a SEN2 revision at or above Revlev(1, 22) returns true.
            return ReadEscPosOptionsSupport.Where(x => x.Key == spc)
                                           .Select(x => x.Value)
                                           .Any(x => x <= revlev);
        }

        public static bool SupportsBanillaSNLock(Revlev revlev)
        {
            if (revlev is null)
            {
                return false; // seriously? how did this happen?
            }

            var spc = GetSpecial(revlev);

            return BanillaSNLock.Where(x => x.Key == spc).Select(x => x.Value).Any(x => x <= revlev);
        }

        /// <summary>
        /// Unlike the other checks, an unlisted special can still pass here, because non-U34
        /// revisions fall through to a fixed revision comparison instead of a table lookup.
        /// </summary>
        public static bool SupportCalCheck(Revlev revlev)
        {
            if (revlev is null)
            {
                return false; // seriously? how did this happen?
            }

            var spc = GetSpecial(revlev);

            // A U34 revision passes from Revlev(1, 3), using the CalCheck table.
            if(spc == Specials.U34) {
                return CalCheck.Where(x => x.Key == spc).Select(x => x.Value).Any(x => x <= revlev);
            }

            // Every other special, including one with no entry in any table, passes once revlev
            // ranks at or above Revlev(1, 20). For example, a revision ranked between 1.3 and 1.20
            // passes if it is U34 and fails otherwise.
            return revlev >= new Revlev(1, 20);
        }

        /// <summary>
        /// Identifies the special by searching the revision's text for the text of each Specials
        /// member. The match is case-insensitive because both sides are lowercased.
        /// </summary>
        public static Specials GetSpecial(Revlev revlev)
        {
            var revisionText = revlev.ToString()
                                     .ToLower();

            // Enum.GetValues returns the members ordered by their underlying values, and that
            // order decides which match counts as first.
            var specials
                = Enum.GetValues(typeof(Specials))
                      .Cast<Specials>();

            // Substring matching means several member names can match the same revision text. All
            // of them are kept so that the choice below can prefer one over another.
            var matches = specials.Where(e => revisionText.Contains(e.GetEnumName()
                                                                     .ToLower()))
                                  .ToList();

            // With no matches, FirstOrDefault returns default(Specials), the member whose value is
            // zero, so unrecognised text maps to that member.
            var first = matches.FirstOrDefault();

            // When the first match is SEN2, the last match is returned instead, so another name
            // found in the same text takes precedence. If SEN2 is the only match, Last also yields
            // SEN2.
            return first != Specials.SEN2 ? first : matches.Last();
        }
    }
}
