/*
 * Defines the data classes that carry a panel's values (firmware version, an ID pair, per-mode
 * colour settings, effect and DMX setup, device settings and a per-model map of enabled features),
 * plus the static helper class panel_utility. The data classes have no behaviour of their own.
 * Every field is public and starts at its type's default (0, false, or the enum's zero value)
 * until a caller fills it. panel_utility keeps no state: get_panel_type sorts a panel_model into
 * mono, dual or full colour, and get_type_name turns that type into a short tag. get_func_map
 * builds a fresh func_enable_map from the model, then applies the shared
 * global_data.disable_effect switch on top. The remaining methods map LED_mode, panel_effect,
 * cmd_mode and panel_model values to display strings, with a dash placeholder for values they do
 * not list.
 */
using CyriLin.my_code;

namespace CyriLin.common_code
{
    /// <summary>
    /// Holds a version as three independent ushort parts, each 0 to 65535. The class has no
    /// comparison or formatting, so any ordering of versions or text output has to combine the
    /// three fields itself.
    /// </summary>
    public class FW_version
    {
        public ushort maior;
        public ushort minor;
        public ushort build;
    }
        /// <summary>
        /// Pairs a 16-bit company_ID with a 32-bit serial_number, 48 bits in all. Nothing here
        /// joins them into one value, so two IDs are equal only when both fields match.
        /// </summary>
        public class RDM_UUID
    {
        public ushort company_ID;
        public uint serial_number;
    }

    /// <summary>
    /// Groups the four values used for CCT mode, each a raw ushort from 0 to 65535. Nothing here
    /// checks colour_temp against the CCT_limit range that get_func_map assigns per model.
    /// </summary>
    public class CCT_data
    {
        public ushort luminosity;
        public ushort colour_temp;
        public ushort green_mag_comp;
        public ushort strobe;
    }

    /// <summary>
    /// Groups the four values used for HSI mode as raw ushorts. As with CCT_data, no range is
    /// enforced on HUE or saturation, so any 0 to 65535 value can be stored.
    /// </summary>
    public class HSI_data
    {
        public ushort luminosity;
        public ushort HUE;
        public ushort saturation;
        public ushort strobe;
    }
    /// <summary>
    /// Holds the four channel levels R, G, B and W next to luminosity, colour_temp, green_mag_comp
    /// and strobe in one object. A sender that uses only some of these fields still carries the
    /// others with whatever the caller set, or 0 if it was never set.
    /// </summary>
    public class RGBW_data
    {
        public ushort luminosity;
        public ushort R;
        public ushort G;
        public ushort B;
        public ushort W;
        public ushort colour_temp;
        public ushort green_mag_comp;
        public ushort strobe;
    }
    /// <summary>
    /// Preset values. Here colore is a plain ushort, while DMX_setup_data stores its preset as the
    /// preset_color enum, so moving a value between the two needs an explicit cast.
    /// </summary>
    public class preset_data
    {
        public ushort luminosity;
        public ushort colore;
        public ushort strobe;
    }

    /// <summary>
    /// Effect settings. par1 and par2 are untyped ushort parameters. get_func_map sets
    /// ena_effect_param to false for every model it lists, so no listed model enables the parameter
    /// flag.
    /// </summary>
    public class effect_data
    {
        public ushort luminosity;
        public panel_effect effect;
        public ushort par1;
        public ushort par2;
    }

    /// <summary>
    /// DMX configuration. mode, preset and effect are enums, while bit_8_16 and signal_loss are raw
    /// bytes, so any value from 0 to 255 is accepted for them without validation.
    /// </summary>
    public class DMX_setup_data
    {
        public LED_mode mode;
        public preset_color preset;
        public panel_effect effect;
        /// <summary>
        /// A plain byte rather than an enum or bool, so values other than the two its name suggests
        /// can be stored; nothing in this class restricts it.
        /// </summary>
        public byte bit_8_16;
        public byte signal_loss;
        public bool ena_RDM;
        /// <summary>
        /// Stored as a byte, so the value it can hold is limited to 0 to 255.
        /// </summary>
        public byte DMX_addr;
    }

    /// <summary>
    /// Device settings, one enum per option. A new instance holds each enum's zero value until a
    /// caller assigns the fields.
    /// </summary>
    public class dev_sett_data
    {
        public devset_fan fan_power;
        public devset_display display_opzion;
        public devset_menu menu_view;
        public devset_filter filter;
        public devset_linearization linearization;
        public devset_cct_limit cct_limit;
    }

    /// <summary>
    /// Per-model feature flags, filled by panel_utility.get_func_map. Every bool defaults to false,
    /// so a model that the method does not list gets a map with every feature disabled.
    /// </summary>
    public class func_enable_map
    {
        public bool valid_map;
        public bool ena_CCT;
        public bool ena_HSI;
        public bool ena_RGBW;
        public bool ena_FRGBW;
        public bool ena_preset;
        public bool ena_effect;
        /// <summary>
        /// False for every model listed in get_func_map. The disable_effect override in that method
        /// does not touch it.
        /// </summary>
        public bool ena_effect_param;
        public bool ena_effect_party;
        public bool ena_effect_copcar;
        public bool ena_effect_disco1;
        public bool ena_effect_disco2;
        public bool ena_effect_television_bw;
        public bool ena_effect_television_col;
        public bool ena_effect_paparazzi;
        public bool ena_effect_lightning;
        public bool ena_effect_explosion;
        public bool ena_effect_fireworks;
        public bool ena_effect_fire;
        /// <summary>
        /// True for every model that get_func_map lists. It is not cleared by the disable_effect
        /// override, so strobe stays enabled even when effects are switched off.
        /// </summary>
        public bool ena_strobe;
        public bool ena_DMX;
        public bool ena_FAN;
        public bool ena_GN;
        public bool ena_CT;
        /// <summary>
        /// get_func_map chooses this by colour family. Monocolor models get NOT_APPL, dual colour
        /// models get K2800_K6500, and full colour models get K2800_K10000.
        /// </summary>
        public func_map_cct_limit CCT_limit;
        /// <summary>
        /// Set independently of CCT_limit. For example, ACTIONPANEL_DUALCOLOR models have the
        /// K2800_K6500 limit with this flag false, while the SUPERPANEL, ULTRAPANEL and HYPERPANEL
        /// dual colour models have the same limit with it true.
        /// </summary>
        public bool ena_menu_CCT_limit;
    }
    
    /// <summary>
    /// No access modifier, so the class is internal to its assembly. All members are static and
    /// none share state, so the methods can be called in any order.
    /// </summary>
    class panel_utility
    {
        /// <summary>
        /// Maps a model to its colour family through one switch with grouped cases. Example:
        /// ULTRAPANEL_60_DUALCOLOR_HARD falls into the second group and returns DUALCOLOR. Any
        /// model not listed, including a new panel_model member that is not added to a group,
        /// returns INVALID.
        /// </summary>
        public static panel_type  get_panel_type(panel_model model)
        {
            // The switch has no default branch, so this initial value is the only result for
            // unlisted models.
            panel_type type = panel_type.INVALID;

            switch (model)
            {
                // The seven monocolor models. get_func_map gives each of them CCT_limit NOT_APPL,
                // which matches this grouping.
                case panel_model.DAYLED_650_MONOCOLOR:
                case panel_model.DAYLED_1000_MONOCOLOR:
                case panel_model.DAYLED_2000_MONOCOLOR:
                case panel_model.LUPOLED_MONOCOLOR:
                case panel_model.MOVIELIGHT_300_MONOCOLOR:
                case panel_model.DAYLED_3000_MONOCOLOR:
                case panel_model.DAYLED_5000_MONOCOLOR:
                    type = panel_type.MONOCOLOR;
                    break;
                // The twenty-three dual colour models. Every one of them gets CCT_limit
                // K2800_K6500 in get_func_map.
                case panel_model.DAYLED_650_DUALCOLOR:
                case panel_model.DAYLED_1000_DUALCOLOR:
                case panel_model.DAYLED_2000_DUALCOLOR:
                case panel_model.SUPERPANEL_30_DUALCOLOR_SOFT:
                case panel_model.SUPERPANEL_30_DUALCOLOR_HARD:
                case panel_model.SUPERPANEL_60_DUALCOLOR_SOFT:
                case panel_model.SUPERPANEL_60_DUALCOLOR_HARD:
                case panel_model.ACTIONPANEL_DUALCOLOR_SOFT:
                case panel_model.ACTIONPANEL_DUALCOLOR_HARD:
                case panel_model.KICKASSPANEL_DUALCOLOR:
                case panel_model.LUPOLED_DUALCOLOR:
                case panel_model.MOVIELIGHT_300_DUALCOLOR:
                case panel_model.ULTRAPANEL_30_DUALCOLOR_SOFT:
                case panel_model.ULTRAPANEL_30_DUALCOLOR_HARD:
                case panel_model.ULTRAPANEL_60_DUALCOLOR_SOFT:
                case panel_model.ULTRAPANEL_60_DUALCOLOR_HARD:
                case panel_model.DAYLED_3000_DUALCOLOR:
                case panel_model.MOVIELIGHT_600_DUALCOLOR:
                case panel_model.DAYLED_5000_DUALCOLOR:
                case panel_model.HYPERPANEL_30_DUALCOLOR_SOFT:
                case panel_model.HYPERPANEL_30_DUALCOLOR_HARD:
                case panel_model.HYPERPANEL_60_DUALCOLOR_SOFT:
                case panel_model.HYPERPANEL_60_DUALCOLOR_HARD:
                    type = panel_type.DUALCOLOR;
                    break;
                // The eighteen full colour models. Every one of them gets CCT_limit K2800_K10000
                // and every effect flag in get_func_map.
                case panel_model.SUPERPANEL_30_FULLCOLOR_SOFT:
                case panel_model.SUPERPANEL_30_FULLCOLOR_HARD:
                case panel_model.SUPERPANEL_60_FULLCOLOR_SOFT:
                case panel_model.SUPERPANEL_60_FULLCOLOR_HARD:
                case panel_model.ACTIONPANEL_FULLCOLOR_SOFT:
                case panel_model.ACTIONPANEL_FULLCOLOR_HARD:
                case panel_model.KICKASSPANEL_FULLCOLOR:
                case panel_model.ULTRAPANEL_30_FULLCOLOR_SOFT:
                case panel_model.ULTRAPANEL_30_FULLCOLOR_HARD:
                case panel_model.ULTRAPANEL_60_FULLCOLOR_SOFT:
                case panel_model.ULTRAPANEL_60_FULLCOLOR_HARD:
                case panel_model.DAYLED_650_FULLCOLOR:
                case panel_model.DAYLED_1000_FULLCOLOR:
                case panel_model.DAYLED_2000_FULLCOLOR:
                case panel_model.DAYLED_3000_FULLCOLOR:
                case panel_model.MOVIELIGHT_300_FULLCOLOR:
                case panel_model.DAYLED_5000_FULLCOLOR:
                case panel_model.MOVIELIGHT_600_FULLCOLOR:
                    type = panel_type.FULLCOLOR;
                    break;
            }
            return type;
        }

        /* restituisce il nome/tag della tipologia del pannello */
        public static string get_type_name(panel_type type)
        {
            // No initial value is needed because every path through the switch, including default,
            // assigns tag.
            string tag;

            switch (type)
            {
                case panel_type.MONOCOLOR:
                    tag = "mono";
                    break;
                case panel_type.DUALCOLOR:
                    tag = "dual";
                    break;
                case panel_type.FULLCOLOR:
                    tag = "full";
                    break;
                // Covers panel_type.INVALID and any other value, such as a number cast to
                // panel_type with no named member, so the method always returns one of four tags.
                default:
                    tag = "invalid";
                    break;
            }
            return tag;
        }

        /* restituisce la mappa di abilitazione delle features specifiche di ciascun modello */
        public static func_enable_map get_func_map(panel_model model)
        {
            // A new object is made on every call, so a caller can change the returned flags
            // without affecting maps handed to other callers.
            func_enable_map map = new func_enable_map();

            // Each case assigns every flag it uses explicitly, including those set to false, so
            // each block reads as a complete feature list for its models. A model with no case
            // keeps all bools false and CCT_limit at the enum's zero value. Example:
            // SUPERPANEL_30_FULLCOLOR_SOFT enables every mode and effect, but not
            // ena_effect_param, and gets K2800_K10000.
            switch (model)
            {
                // Monocolor group: only CCT and strobe are enabled among the modes. ena_effect is
                // false while paparazzi and lightning are true, which shows that this method sets
                // the individual effect flags independently of ena_effect.
                case panel_model.DAYLED_650_MONOCOLOR:
                case panel_model.DAYLED_3000_MONOCOLOR:
                case panel_model.DAYLED_5000_MONOCOLOR:
                    map.ena_CCT = true;
                    map.ena_GN = false;
                    map.ena_CT = false;
                    map.ena_HSI = false;
                    map.ena_RGBW = false;
                    map.ena_FRGBW = false;
                    map.ena_preset = false;
                    map.ena_effect = false;
                    map.ena_effect_param = false;
                    map.ena_strobe = true;
                    map.ena_effect_party = false;
                    map.ena_effect_copcar = false;
                    map.ena_effect_disco1 = false;
                    map.ena_effect_disco2 = false;
                    map.ena_effect_television_bw = false;
                    map.ena_effect_television_col = false;
                    map.ena_effect_paparazzi = true;
                    map.ena_effect_lightning = true;
                    map.ena_effect_explosion = false;
                    map.ena_effect_fireworks = false;
                    map.ena_effect_fire = false;
                    map.ena_DMX = true;
                    map.ena_FAN = false;
                    map.CCT_limit = func_map_cct_limit.NOT_APPL;
                    map.ena_menu_CCT_limit = false;
                    break;
                // Compared with the monocolor block above, this dual colour block also enables
                // ena_CT and television_bw, and sets CCT_limit to K2800_K6500.
                case panel_model.DAYLED_650_DUALCOLOR:
                case panel_model.DAYLED_3000_DUALCOLOR:
                case panel_model.DAYLED_5000_DUALCOLOR:
                    map.ena_CCT = true;
                    map.ena_GN = false;
                    map.ena_CT = true;
                    map.ena_HSI = false;
                    map.ena_RGBW = false;
                    map.ena_FRGBW = false;
                    map.ena_preset = false;
                    map.ena_effect = false;
                    map.ena_effect_param = false;
                    map.ena_strobe = true;
                    map.ena_effect_party = false;
                    map.ena_effect_copcar = false;
                    map.ena_effect_disco1 = false;
                    map.ena_effect_disco2 = false;
                    map.ena_effect_television_bw = true;
                    map.ena_effect_television_col = false;
                    map.ena_effect_paparazzi = true;
                    map.ena_effect_lightning = true;
                    map.ena_effect_explosion = false;
                    map.ena_effect_fireworks = false;
                    map.ena_effect_fire = false;
                    map.ena_DMX = true;
                    map.ena_FAN = false;
                    map.CCT_limit = func_map_cct_limit.K2800_K6500;
                    map.ena_menu_CCT_limit = false;
                    break;

                // Sets exactly the same values as the DAYLED_650/3000/5000 monocolor block.
                // Because it is a separate case, changing one block does not change the other.
                case panel_model.DAYLED_1000_MONOCOLOR:
                    map.ena_CCT = true;
                    map.ena_GN = false;
                    map.ena_CT = false;
                    map.ena_HSI = false;
                    map.ena_RGBW = false;
                    map.ena_FRGBW = false;
                    map.ena_preset = false;
                    map.ena_effect = false;
                    map.ena_effect_param = false;
                    map.ena_strobe = true;
                    map.ena_effect_party = false;
                    map.ena_effect_copcar = false;
                    map.ena_effect_disco1 = false;
                    map.ena_effect_disco2 = false;
                    map.ena_effect_television_bw = false;
                    map.ena_effect_television_col = false;
                    map.ena_effect_paparazzi = true;
                    map.ena_effect_lightning = true;
                    map.ena_effect_explosion = false;
                    map.ena_effect_fireworks = false;
                    map.ena_effect_fire = false;
                    map.ena_DMX = true;
                    map.ena_FAN = false;
                    map.CCT_limit = func_map_cct_limit.NOT_APPL;
                    map.ena_menu_CCT_limit = false;
                    break;
                // Sets exactly the same values as the DAYLED_650/3000/5000 dual colour block, kept
                // as its own case.
                case panel_model.DAYLED_1000_DUALCOLOR:
                    map.ena_CCT = true;
                    map.ena_GN = false;
                    map.ena_CT = true;
                    map.ena_HSI = false;
                    map.ena_RGBW = false;
                    map.ena_FRGBW = false;
                    map.ena_preset = false;
                    map.ena_effect = false;
                    map.ena_effect_param = false;
                    map.ena_strobe = true;
                    map.ena_effect_party = false;
                    map.ena_effect_copcar = false;
                    map.ena_effect_disco1 = false;
                    map.ena_effect_disco2 = false;
                    map.ena_effect_television_bw = true;
                    map.ena_effect_television_col = false;
                    map.ena_effect_paparazzi = true;
                    map.ena_effect_lightning = true;
                    map.ena_effect_explosion = false;
                    map.ena_effect_fireworks = false;
                    map.ena_effect_fire = false;
                    map.ena_DMX = true;
                    map.ena_FAN = false;
                    map.CCT_limit = func_map_cct_limit.K2800_K6500;
                    map.ena_menu_CCT_limit = false;
                    break;

                // Sets the same values as the other monocolor blocks: CCT and strobe, the
                // paparazzi and lightning effects, DMX on and fan off.
                case panel_model.DAYLED_2000_MONOCOLOR:
                case panel_model.MOVIELIGHT_300_MONOCOLOR:
                    map.ena_CCT = true;
                    map.ena_GN = false;
                    map.ena_CT = false;
                    map.ena_HSI = false;
                    map.ena_RGBW = false;
                    map.ena_FRGBW = false;
                    map.ena_preset = false;
                    map.ena_effect = false;
                    map.ena_effect_param = false;
                    map.ena_strobe = true;
                    map.ena_effect_party = false;
                    map.ena_effect_copcar = false;
                    map.ena_effect_disco1 = false;
                    map.ena_effect_disco2 = false;
                    map.ena_effect_television_bw = false;
                    map.ena_effect_television_col = false;
                    map.ena_effect_paparazzi = true;
                    map.ena_effect_lightning = true;
                    map.ena_effect_explosion = false;
                    map.ena_effect_fireworks = false;
                    map.ena_effect_fire = false;
                    map.ena_DMX = true;
                    map.ena_FAN = false;
                    map.CCT_limit = func_map_cct_limit.NOT_APPL;
                    map.ena_menu_CCT_limit = false;
                    break;
                
                // Sets the same values as the other DAYLED dual colour blocks.
                // MOVIELIGHT_600_DUALCOLOR gets its flags here.
                case panel_model.DAYLED_2000_DUALCOLOR:
                case panel_model.MOVIELIGHT_300_DUALCOLOR:
                case panel_model.MOVIELIGHT_600_DUALCOLOR:
                    map.ena_CCT = true;
                    map.ena_GN = false;
                    map.ena_CT = true;
                    map.ena_HSI = false;
                    map.ena_RGBW = false;
                    map.ena_FRGBW = false;
                    map.ena_preset = false;
                    map.ena_effect = false;
                    map.ena_effect_param = false;
                    map.ena_strobe = true;
                    map.ena_effect_party = false;
                    map.ena_effect_copcar = false;
                    map.ena_effect_disco1 = false;
                    map.ena_effect_disco2 = false;
                    map.ena_effect_television_bw = true;
                    map.ena_effect_television_col = false;
                    map.ena_effect_paparazzi = true;
                    map.ena_effect_lightning = true;
                    map.ena_effect_explosion = false;
                    map.ena_effect_fireworks = false;
                    map.ena_effect_fire = false;
                    map.ena_DMX = true;
                    map.ena_FAN = false;
                    map.CCT_limit = func_map_cct_limit.K2800_K6500;
                    map.ena_menu_CCT_limit = false;
                    break;

                // Like the other dual colour blocks, but ena_FAN and ena_menu_CCT_limit are true.
                // These two flags are what separate this group from the DAYLED and MOVIELIGHT dual
                // colour models.
                case panel_model.SUPERPANEL_30_DUALCOLOR_SOFT:
                case panel_model.SUPERPANEL_30_DUALCOLOR_HARD:
                case panel_model.SUPERPANEL_60_DUALCOLOR_SOFT:
                case panel_model.SUPERPANEL_60_DUALCOLOR_HARD:
                case panel_model.ULTRAPANEL_30_DUALCOLOR_SOFT:
                case panel_model.ULTRAPANEL_30_DUALCOLOR_HARD:
                case panel_model.ULTRAPANEL_60_DUALCOLOR_SOFT:
                case panel_model.ULTRAPANEL_60_DUALCOLOR_HARD:
                case panel_model.HYPERPANEL_30_DUALCOLOR_SOFT:
                case panel_model.HYPERPANEL_30_DUALCOLOR_HARD:
                case panel_model.HYPERPANEL_60_DUALCOLOR_SOFT:
                case panel_model.HYPERPANEL_60_DUALCOLOR_HARD:
                    map.ena_CCT = true;
                    map.ena_GN = false;
                    map.ena_CT = true;
                    map.ena_HSI = false;
                    map.ena_RGBW = false;
                    map.ena_FRGBW = false;
                    map.ena_preset = false;
                    map.ena_effect = false;
                    map.ena_effect_param = false;
                    map.ena_strobe = true;
                    map.ena_effect_party = false;
                    map.ena_effect_copcar = false;
                    map.ena_effect_disco1 = false;
                    map.ena_effect_disco2 = false;
                    map.ena_effect_television_bw = true;
                    map.ena_effect_television_col = false;
                    map.ena_effect_paparazzi = true;
                    map.ena_effect_lightning = true;
                    map.ena_effect_explosion = false;
                    map.ena_effect_fireworks = false;
                    map.ena_effect_fire = false;
                    map.ena_DMX = true;
                    map.ena_FAN = true;
                    map.CCT_limit = func_map_cct_limit.K2800_K6500;
                    map.ena_menu_CCT_limit = true;
                    break;
                // Full colour block: every mode and all eleven effects are on, DMX and fan are on,
                // and the CCT limit is K2800_K10000 with the menu entry enabled. Only
                // ena_effect_param stays false.
                case panel_model.SUPERPANEL_30_FULLCOLOR_SOFT:
                case panel_model.SUPERPANEL_30_FULLCOLOR_HARD:
                case panel_model.ULTRAPANEL_30_FULLCOLOR_SOFT:
                case panel_model.ULTRAPANEL_30_FULLCOLOR_HARD:
                    map.ena_CCT = true;
                    map.ena_HSI = true;
                    map.ena_GN = true;
                    map.ena_CT = true;
                    map.ena_RGBW = true;
                    map.ena_FRGBW = true;
                    map.ena_preset = true;
                    map.ena_effect = true;
                    map.ena_effect_param = false;
                    map.ena_strobe = true;
                    map.ena_effect_party = true;
                    map.ena_effect_copcar = true;
                    map.ena_effect_disco1 = true;
                    map.ena_effect_disco2 = true;
                    map.ena_effect_television_bw = true;
                    map.ena_effect_television_col = true;
                    map.ena_effect_paparazzi = true;
                    map.ena_effect_lightning = true;
                    map.ena_effect_explosion = true;
                    map.ena_effect_fireworks = true;
                    map.ena_effect_fire = true;
                    map.ena_DMX = true;
                    map.ena_FAN = true;
                    map.CCT_limit = func_map_cct_limit.K2800_K10000;
                    map.ena_menu_CCT_limit = true;
                    break;
                // Same values as the 30 full colour block above. Panel size does not change any
                // flag.
                case panel_model.SUPERPANEL_60_FULLCOLOR_SOFT:
                case panel_model.SUPERPANEL_60_FULLCOLOR_HARD:
                case panel_model.ULTRAPANEL_60_FULLCOLOR_SOFT:
                case panel_model.ULTRAPANEL_60_FULLCOLOR_HARD:
                    map.ena_CCT = true;
                    map.ena_HSI = true;
                    map.ena_GN = true;
                    map.ena_CT = true;
                    map.ena_RGBW = true;
                    map.ena_FRGBW = true;
                    map.ena_preset = true;
                    map.ena_effect = true;
                    map.ena_effect_param = false;
                    map.ena_strobe = true;
                    map.ena_effect_party = true;
                    map.ena_effect_copcar = true;
                    map.ena_effect_disco1 = true;
                    map.ena_effect_disco2 = true;
                    map.ena_effect_television_bw = true;
                    map.ena_effect_television_col = true;
                    map.ena_effect_paparazzi = true;
                    map.ena_effect_lightning = true;
                    map.ena_effect_explosion = true;
                    map.ena_effect_fireworks = true;
                    map.ena_effect_fire = true;
                    map.ena_DMX = true;
                    map.ena_FAN = true;
                    map.CCT_limit = func_map_cct_limit.K2800_K10000;
                    map.ena_menu_CCT_limit = true;
                    break;

                // Matches the 379 dual colour block except that ena_menu_CCT_limit is false, so
                // these models have the fan but not the CCT limit menu entry.
                case panel_model.ACTIONPANEL_DUALCOLOR_SOFT:
                case panel_model.ACTIONPANEL_DUALCOLOR_HARD:
                    map.ena_CCT = true;
                    map.ena_GN = false;
                    map.ena_CT = true;
                    map.ena_HSI = false;
                    map.ena_RGBW = false;
                    map.ena_FRGBW = false;
                    map.ena_preset = false;
                    map.ena_effect = false;
                    map.ena_effect_param = false;
                    map.ena_strobe = true;
                    map.ena_effect_party = false;
                    map.ena_effect_copcar = false;
                    map.ena_effect_disco1 = false;
                    map.ena_effect_disco2 = false;
                    map.ena_effect_television_bw = true;
                    map.ena_effect_television_col = false;
                    map.ena_effect_paparazzi = true;
                    map.ena_effect_lightning = true;
                    map.ena_effect_explosion = false;
                    map.ena_effect_fireworks = false;
                    map.ena_effect_fire = false;
                    map.ena_DMX = true;
                    map.ena_FAN = true;
                    map.CCT_limit = func_map_cct_limit.K2800_K6500;
                    map.ena_menu_CCT_limit = false;
                    break;
                // Same values as the other full colour blocks, including DMX and fan.
                case panel_model.ACTIONPANEL_FULLCOLOR_SOFT:
                case panel_model.ACTIONPANEL_FULLCOLOR_HARD:
                    map.ena_CCT = true;
                    map.ena_GN = true;
                    map.ena_CT = true;
                    map.ena_HSI = true;
                    map.ena_RGBW = true;
                    map.ena_FRGBW = true;
                    map.ena_preset = true;
                    map.ena_effect = true;
                    map.ena_effect_param = false;
                    map.ena_strobe = true;
                    map.ena_effect_party = true;
                    map.ena_effect_copcar = true;
                    map.ena_effect_disco1 = true;
                    map.ena_effect_disco2 = true;
                    map.ena_effect_television_bw = true;
                    map.ena_effect_television_col = true;
                    map.ena_effect_paparazzi = true;
                    map.ena_effect_lightning = true;
                    map.ena_effect_explosion = true;
                    map.ena_effect_fireworks = true;
                    map.ena_effect_fire = true;
                    map.ena_DMX = true;
                    map.ena_FAN = true;
                    map.CCT_limit = func_map_cct_limit.K2800_K10000;
                    map.ena_menu_CCT_limit = true;
                    break;

                // The only dual colour model with ena_GN true, and the only dual colour model with
                // ena_DMX false. Fan is also off.
                case panel_model.KICKASSPANEL_DUALCOLOR:
                    map.ena_CCT = true;
                    map.ena_GN = true;
                    map.ena_CT = true;
                    map.ena_HSI = false;
                    map.ena_RGBW = false;
                    map.ena_FRGBW = false;
                    map.ena_preset = false;
                    map.ena_effect = false;
                    map.ena_effect_param = false;
                    map.ena_strobe = true;
                    map.ena_effect_party = false;
                    map.ena_effect_copcar = false;
                    map.ena_effect_disco1 = false;
                    map.ena_effect_disco2 = false;
                    map.ena_effect_television_bw = true;
                    map.ena_effect_television_col = false;
                    map.ena_effect_paparazzi = true;
                    map.ena_effect_lightning = true;
                    map.ena_effect_explosion = false;
                    map.ena_effect_fireworks = false;
                    map.ena_effect_fire = false;
                    map.ena_DMX = false;
                    map.ena_FAN = false;
                    map.CCT_limit = func_map_cct_limit.K2800_K6500;
                    map.ena_menu_CCT_limit = false;
                    break;
                // Full colour feature set, but ena_DMX and ena_FAN are both false. This sets it
                // apart from every other full colour model.
                case panel_model.KICKASSPANEL_FULLCOLOR:
                    map.ena_CCT = true;
                    map.ena_GN = true;
                    map.ena_CT = true;
                    map.ena_HSI = true;
                    map.ena_RGBW = true;
                    map.ena_FRGBW = true;
                    map.ena_preset = true;
                    map.ena_effect = true;
                    map.ena_effect_param = false;
                    map.ena_strobe = true;
                    map.ena_effect_party = true;
                    map.ena_effect_copcar = true;
                    map.ena_effect_disco1 = true;
                    map.ena_effect_disco2 = true;
                    map.ena_effect_television_bw = true;
                    map.ena_effect_television_col = true;
                    map.ena_effect_paparazzi = true;
                    map.ena_effect_lightning = true;
                    map.ena_effect_explosion = true;
                    map.ena_effect_fireworks = true;
                    map.ena_effect_fire = true;
                    map.ena_DMX = false;
                    map.ena_FAN = false;
                    map.CCT_limit = func_map_cct_limit.K2800_K10000;
                    map.ena_menu_CCT_limit = true;
                    break;

                // Same as the other monocolor blocks except that ena_FAN is true.
                case panel_model.LUPOLED_MONOCOLOR:
                    map.ena_CCT = true;
                    map.ena_GN = false;
                    map.ena_CT = false;
                    map.ena_HSI = false;
                    map.ena_RGBW = false;
                    map.ena_FRGBW = false;
                    map.ena_preset = false;
                    map.ena_effect = false;
                    map.ena_effect_param = false;
                    map.ena_strobe = true;
                    map.ena_effect_party = false;
                    map.ena_effect_copcar = false;
                    map.ena_effect_disco1 = false;
                    map.ena_effect_disco2 = false;
                    map.ena_effect_television_bw = false;
                    map.ena_effect_television_col = false;
                    map.ena_effect_paparazzi = true;
                    map.ena_effect_lightning = true;
                    map.ena_effect_explosion = false;
                    map.ena_effect_fireworks = false;
                    map.ena_effect_fire = false;
                    map.ena_DMX = true;
                    map.ena_FAN = true;
                    map.CCT_limit = func_map_cct_limit.NOT_APPL;
                    map.ena_menu_CCT_limit = false;
                    break;
                // A mix found in no other case: HSI, GN, preset and the fire effect are enabled,
                // while RGBW, FRGBW and ena_effect are false.
                case panel_model.LUPOLED_DUALCOLOR:
                    map.ena_CCT = true;
                    map.ena_HSI = true;
                    map.ena_GN = true;
                    map.ena_CT = true;
                    map.ena_RGBW = false;
                    map.ena_FRGBW = false;
                    map.ena_preset = true;
                    map.ena_effect = false;
                    map.ena_effect_param = false;
                    map.ena_strobe = true;
                    map.ena_effect_party = false;
                    map.ena_effect_copcar = false;
                    map.ena_effect_disco1 = false;
                    map.ena_effect_disco2 = false;
                    map.ena_effect_television_bw = true;
                    map.ena_effect_television_col = false;
                    map.ena_effect_paparazzi = true;
                    map.ena_effect_lightning = true;
                    map.ena_effect_explosion = false;
                    map.ena_effect_fireworks = false;
                    map.ena_effect_fire = true;
                    map.ena_DMX = true;
                    map.ena_FAN = false;
                    map.CCT_limit = func_map_cct_limit.K2800_K6500;
                    map.ena_menu_CCT_limit = false;
                    break;
                // The DAYLED and MOVIELIGHT full colour models. They get the same values as the
                // SUPERPANEL, ULTRAPANEL and ACTIONPANEL full colour blocks.
                case panel_model.DAYLED_650_FULLCOLOR:
                case panel_model.DAYLED_1000_FULLCOLOR:
                case panel_model.DAYLED_2000_FULLCOLOR:
                case panel_model.DAYLED_3000_FULLCOLOR:
                case panel_model.MOVIELIGHT_300_FULLCOLOR:
                case panel_model.DAYLED_5000_FULLCOLOR:
                case panel_model.MOVIELIGHT_600_FULLCOLOR:
                    map.ena_CCT = true;
                    map.ena_GN = true;
                    map.ena_CT = true;
                    map.ena_HSI = true;
                    map.ena_RGBW = true;
                    map.ena_FRGBW = true;
                    map.ena_preset = true;
                    map.ena_effect = true;
                    map.ena_effect_param = false;
                    map.ena_strobe = true;
                    map.ena_effect_party = true;
                    map.ena_effect_copcar = true;
                    map.ena_effect_disco1 = true;
                    map.ena_effect_disco2 = true;
                    map.ena_effect_television_bw = true;
                    map.ena_effect_television_col = true;
                    map.ena_effect_paparazzi = true;
                    map.ena_effect_lightning = true;
                    map.ena_effect_explosion = true;
                    map.ena_effect_fireworks = true;
                    map.ena_effect_fire = true;
                    map.ena_DMX = true;
                    map.ena_FAN = true;
                    map.CCT_limit = func_map_cct_limit.K2800_K10000;
                    map.ena_menu_CCT_limit = true;
                    break;
            }

            // Runs after the switch, so this shared flag overrides every per-model effect setting.
            // It clears ena_effect and all eleven named effect flags, but leaves ena_effect_param,
            // ena_strobe, ena_preset and the mode flags unchanged. The flag is read on each call,
            // so a map built before the flag changes keeps its earlier values.
            if(global_data.disable_effect)
            {
                map.ena_effect = false;
                map.ena_effect_party = false;
                map.ena_effect_copcar = false;
                map.ena_effect_disco1 = false;
                map.ena_effect_disco2 = false;
                map.ena_effect_television_bw = false;
                map.ena_effect_television_col = false;
                map.ena_effect_paparazzi = false;
                map.ena_effect_lightning = false;
                map.ena_effect_explosion = false;
                map.ena_effect_fireworks = false;
                map.ena_effect_fire = false;
            }

            return map;
        }

        /* restituisce il nome del modello lampada passato */
        public static string get_model_name(panel_model model)
        {
            string name;

            // Compares the enum's underlying numbers, so the result depends on panel_model's
            // declaration order. Only values from DAYLED_650_MONOCOLOR through
            // MOVIELIGHT_600_FULLCOLOR are named. Enum.ToString returns the member name, such as
            // "KICKASSPANEL_FULLCOLOR", or the number as digits for an in-range value with no
            // member. Because get_panel_type uses explicit cases instead, a model can get a name
            // here yet still return INVALID there.
            if ((model >= panel_model.DAYLED_650_MONOCOLOR) && (model <= panel_model.MOVIELIGHT_600_FULLCOLOR))
            {
                name = model.ToString();
            }
            else
            {
                // A fixed run of dashes for out-of-range values. It is longer than the
                // placeholders the other methods in this class use.
                name = "-----------";
            }
            return name;
        }

        /* restituisce il nome della modalità di controllo passata */
        public static string LED_mode_to_string(LED_mode mode)
        {
            string name;

            // Each listed mode returns text equal to its enum member name. Any other value,
            // including one cast from an unlisted number, returns four dashes.
            switch(mode)
            {
                case LED_mode.CCT:
                    name = "CCT";
                    break;
                case LED_mode.HSI:
                    name = "HSI";
                    break;
                case LED_mode.RGBW:
                    name = "RGBW";
                    break;
                case LED_mode.FRGBW:
                    name = "FRGBW";
                    break;
                case LED_mode.PRESET:
                    name = "PRESET";
                    break;
                case LED_mode.EFFECT:
                    name = "EFFECT";
                    break;
                default:
                    name = "----";
                    break;
            }
            return name;
        }

        /* restituisce il nome dell'effetto passato */
        public static string effect_type_to_string(panel_effect effect)
        {
            // The initial value serves as the fallback because the switch has no default branch.
            // Any panel_effect not listed returns six dashes, not the four dashes that
            // LED_mode_to_string and get_cmd_name return.
            string name = "------";
            
            // All eleven effects that func_enable_map has flags for are listed, and each returns
            // the same text as its enum member name.
            switch(effect)
            {
                case panel_effect.PARTY:
                    name = "PARTY";
                    break;
                case panel_effect.COPCAR:
                    name = "COPCAR";
                    break;
                case panel_effect.DISCO_1:
                    name = "DISCO_1";
                    break;
                case panel_effect.DISCO_2:
                    name = "DISCO_2";
                    break;
                case panel_effect.TELEVISION_BW:
                    name = "TELEVISION_BW";
                    break;
                case panel_effect.TELEVISION_COL:
                    name = "TELEVISION_COL";
                    break;
                case panel_effect.PAPARAZZI:
                    name = "PAPARAZZI";
                    break;
                case panel_effect.LIGHTNING:
                    name = "LIGHTNING";
                    break;
                case panel_effect.EXPLOSION:
                    name = "EXPLOSION";
                    break;
                case panel_effect.FIREWORKS:
                    name = "FIREWORKS";
                    break;
                case panel_effect.FIRE:
                    name = "FIRE";
                    break;
            }
            return name;
        }

        /* restituisce il nome del controllo passato */
        public static string get_cmd_name(cmd_mode mode)
        {
            string name;

            // Only MANUAL, DMX and BLE are named. Any other cmd_mode value returns four dashes,
            // the same placeholder LED_mode_to_string uses.
            switch(mode)
            {
                case cmd_mode.MANUAL :
                    name = "MANUAL";
                    break;
                case cmd_mode.DMX :
                    name = "DMX";
                    break;
                case cmd_mode.BLE :
                    name = "BLE";
                    break;
                default:
                    name = "----";
                    break;
            }
            return name;
        }
    }

}
