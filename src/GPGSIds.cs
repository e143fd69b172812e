/*
 * Holds string constants for achievement identifiers. They cover several single levels, completion
 * of sets one to four, and completion of every level. Entries are not in level or set order.
 */
using UnityEngine;

public static class GPGSIds
{
    public const string achievement_level_405 = "ACHIEVEMENT_ID_LEVEL_405";
    public const string achievement_level_104 = "ACHIEVEMENT_ID_LEVEL_104";
    public const string achievement_level_307 = "ACHIEVEMENT_ID_LEVEL_307";
    /// <summary>
    /// Set-completion entries are mixed in with the per-level ones rather than grouped together.
    /// </summary>
    public const string achievement_set_1_complete = "ACHIEVEMENT_ID_SET_1_COMPLETE";
    public const string achievement_level_309 = "ACHIEVEMENT_ID_LEVEL_309";
    public const string achievement_level_209 = "ACHIEVEMENT_ID_LEVEL_209";
    public const string achievement_level_415 = "ACHIEVEMENT_ID_LEVEL_415";
    public const string achievement_set_2_complete = "ACHIEVEMENT_ID_SET_2_COMPLETE";
    public const string achievement_set_3_complete = "ACHIEVEMENT_ID_SET_3_COMPLETE";
    public const string achievement_set_4_complete = "ACHIEVEMENT_ID_SET_4_COMPLETE";
    public const string achievement_level_210 = "ACHIEVEMENT_ID_LEVEL_210";
    public const string achievement_level_112 = "ACHIEVEMENT_ID_LEVEL_112";
    /// <summary>
    /// This entry stands apart from the four per-set completion achievements.
    /// </summary>
    public const string achievement_all_levels_complete = "ACHIEVEMENT_ID_ALL_LEVELS_COMPLETE";
}
