/*
 * Defines the byte offsets and the coded values used to read panel data blocks: an OTA descriptor
 * layout, a per-device list record layout, and the enums for modes, models, settings, presets and
 * effects. The width of each field follows from the next offset, so the offset enums must keep
 * ascending order. Most value enums reserve 0 for INVALID, NONE or an off state, but panel_effect
 * starts real values at 0.
 */
namespace CyriLin.common_code {
    /// <summary>
    /// The layout is 48 bytes in total: END_ID at 46 is a uint16_t, so it fills bytes 46 and 47.
    /// </summary>
    public enum OTA_desc_offset {
        START_ID            = 0,
        MODEL               = 2,
        RAD_FW_VERS         = 3,//uint32_t    
        RAD_HW_VERS         = 7,
        /// <summary>
        /// RDM_UUID spans bytes 8 to 13 (6 bytes), because PAN_FW_VERS starts at 14.
        /// </summary>
        RDM_UUID            = 8,
        PAN_FW_VERS         = 14,//uint32_t    
        PAN_HW_VERS         = 18,
        /// <summary>
        /// NAME spans bytes 19 to 45, which is 27 bytes, up to END_ID.
        /// </summary>
        NAME                = 19,
        END_ID              = 46,//uint16_t    
    }

    /// <summary>
    /// This is the record layout of one device entry. Each field runs up to the next offset, and
    /// FILL at 166 marks where the used bytes end.
    /// </summary>
    public enum device_list_offset {
        USE_FLG = 0,
        PACK_REVIS = 1,

        /// <summary>
        /// BLE_ADDR takes 6 bytes (2 to 7). NODE_STAT to BOOT_CODE are single bytes at 8 to 13.
        /// </summary>
        BLE_ADDR = 	2,
        NODE_STAT = 	8,     
        MODEL = 	9,        
        LED_MODE =	10,    
        CMD_MODE =	11,
        PANN_FAIL= 	12,      
        BOOT_CODE= 	13,       
        RESERV   = 	14,        
        /// <summary>
        /// LOC_RSSI and REM_RSSI are single bytes. SEC_FROM_BOOT takes 4 bytes (21 to 24), and
        /// RESERV1 takes another 4.
        /// </summary>
        LOC_RSSI = 	18,        
        REM_RSSI =	19,
        NODE_NUM =	20,
        SEC_FROM_BOOT=21,
        RESERV1=	25,
        /// <summary>
        /// USER_NAME and BLE_NAME take 16 bytes each (29 to 44 and 45 to 60). UUID takes 6 bytes
        /// (61 to 66).
        /// </summary>
        USER_NAME=	29,
        BLE_NAME=	45,
        UUID    =	61,

        /// <summary>
        /// The FW fields are 4 bytes wide and the HW fields are 1 byte, e.g. FW_RADIO takes 67 to
        /// 70 and HW_RADIO takes 71.
        /// </summary>
        FW_RADIO=	67 ,
        HW_RADIO=	71 ,
        FW_PANEL=	72 ,
        HW_PANEL=	76 ,

        /// <summary>
        /// The mode data blocks are 8, 8, 16, 6 and 8 bytes long: CCT 77 to 84, HSI 85 to 92, RGBW
        /// 93 to 108, PRESET 109 to 114 and EFFECT 115 to 122.
        /// </summary>
        CCT_DATA=   77,     
        HSI_DATA=   85,     
        RGBW_DATA=  93,     
        PRESET_DATA=109,     
        EFFECT_DATA=115,

        /// <summary>
        /// DEVSETT takes 6 bytes and DMXSETT takes 8. RESERV2 pads 27 bytes (137 to 163), before
        /// the single bytes DISCO_FULL and DB10_VERS.
        /// </summary>
        DEVSETT_DATA=123,
        DMXSETT_DATA=129,
        RESERV2=    137,
        DISCO_FULL= 164,        
        DB10_VERS=  165,
        FILL=       166,
    }

    /// <summary>
    /// INVALID is implicitly 0, so the explicit values 1 to 3 never overlap it.
    /// </summary>
    public enum cmd_mode : ushort {
        INVALID,
        MANUAL  = 1, /*canale locale*/
        DMX     = 2,
        BLE     = 3, 
    }

    public enum devset_linearization {
        LINEAR,
        EXPONENTIAL,
        LOGARITMIC,
    }
    
    public enum devset_fan {
        OFF, 
        ON,
    }
    
    public enum devset_display {
        SEC30,
        MIN1,
        ALWAYS,
    } 
    
    public enum devset_filter {
        FULL_SPEED,
        NORMAL_SPEED,
        HIGH_SPEED,
        LOW_SPEED,
    }
    public enum devset_menu{
        MANUAL_DMX,
        ONLY_MANUAL,
        ONLY_DMX,
    }

    public enum devset_cct_limit {
        NO_LIMIT,
        LIMITED,
    }
   
    public enum node_func_mode {
        NODE_ST_UNKN,
        NODE_ST_INIT,
        NODE_ST_NCO,
        NODE_ST_TX,
        NODE_ST_RX,
    }

    public enum func_map_cct_limit {
        NOT_APPL = 0,
        K2800_K6500,
        K2800_K10000,
    }

    /// <summary>
    /// The values 1 to 6 follow the same order as the colour-mode IDs in DB6_data_ID, from CCT at 1
    /// to EFFECT at 6.
    /// </summary>
    public enum LED_mode : ushort {
        INVALID = 0,
        CCT     = 1,
        HSI     = 2,
        RGBW    = 3,
        FRGBW   = 4,
        PRESET  = 5,
        EFFECT  = 6,
    }

    public enum panel_type : ushort {
        INVALID = 0,
        MONOCOLOR,  // CCT
        DUALCOLOR,   // CCT + DUV
        FULLCOLOR,  // HSI + RGB
    }

    /// <summary>
    /// The values are positional. The first member after INVALID is 1 and each later one adds 1, up
    /// to 48 for the last member. The families are not grouped by number range, so any new model
    /// has to go at the end, or every later value shifts.
    /// </summary>
    public enum panel_model : ushort {
        INVALID = 0,
        DAYLED_650_MONOCOLOR = 1,
        DAYLED_650_DUALCOLOR,
        
        DAYLED_1000_MONOCOLOR,
        DAYLED_1000_DUALCOLOR,
        
        DAYLED_2000_MONOCOLOR,
        DAYLED_2000_DUALCOLOR,
        
        SUPERPANEL_30_DUALCOLOR_SOFT,
        SUPERPANEL_30_DUALCOLOR_HARD,
        
        SUPERPANEL_30_FULLCOLOR_SOFT,
        SUPERPANEL_30_FULLCOLOR_HARD,

        SUPERPANEL_60_DUALCOLOR_SOFT,
        SUPERPANEL_60_DUALCOLOR_HARD,

        SUPERPANEL_60_FULLCOLOR_SOFT,
        SUPERPANEL_60_FULLCOLOR_HARD,

        ACTIONPANEL_DUALCOLOR_SOFT,
        ACTIONPANEL_DUALCOLOR_HARD,

        ACTIONPANEL_FULLCOLOR_SOFT,
        ACTIONPANEL_FULLCOLOR_HARD,

        KICKASSPANEL_DUALCOLOR,
        KICKASSPANEL_FULLCOLOR,

        LUPOLED_MONOCOLOR,
        LUPOLED_DUALCOLOR,

        MOVIELIGHT_300_MONOCOLOR,
        MOVIELIGHT_300_DUALCOLOR,

        ULTRAPANEL_30_DUALCOLOR_SOFT,
        ULTRAPANEL_30_DUALCOLOR_HARD,
        ULTRAPANEL_60_DUALCOLOR_SOFT,
        ULTRAPANEL_60_DUALCOLOR_HARD,
        ULTRAPANEL_30_FULLCOLOR_SOFT,
        ULTRAPANEL_30_FULLCOLOR_HARD,
        ULTRAPANEL_60_FULLCOLOR_SOFT,
        ULTRAPANEL_60_FULLCOLOR_HARD,

        /// <summary>
        /// These four members continue the count at 33 to 36 and do not follow their family's
        /// earlier entries, which sit at 1 to 6.
        /// </summary>
        DAYLED_650_FULLCOLOR,
        DAYLED_1000_FULLCOLOR,
        DAYLED_2000_FULLCOLOR,
        DAYLED_3000_FULLCOLOR,

        MOVIELIGHT_300_FULLCOLOR,
        DAYLED_3000_MONOCOLOR,
        DAYLED_3000_DUALCOLOR,
        MOVIELIGHT_600_DUALCOLOR,

        DAYLED_5000_MONOCOLOR,
        DAYLED_5000_DUALCOLOR,    
        DAYLED_5000_FULLCOLOR,
        
        HYPERPANEL_30_DUALCOLOR_SOFT,
        HYPERPANEL_30_DUALCOLOR_HARD,
        HYPERPANEL_60_DUALCOLOR_SOFT,
        HYPERPANEL_60_DUALCOLOR_HARD,

        MOVIELIGHT_600_FULLCOLOR,
    }

    /// <summary>
    /// Every value is explicit. Colours run from 1 to 51 after OFF at 0.
    /// </summary>
    public enum preset_color : ushort {
        OFF					=0,
        WHITE_5600			=1,
        WHITE_3200			=2,
        WHITE_4400			=3,
        RED					=4,
        GREEN				=5,
        BLUE				=6,
        SOFT_PINK			=7,
        PURPLE				=8,
        GOLD				=9,
        ORANGE				=10,
        DIVA_GREEN			=11,
        CARIBBEAN			=12,
        PASTEL_BLUE			=13,
        CERULEAN			=14,
        LAVENDER			=15,
        MAGENTA				=16,
        STRAWBERRY			=17,
        LIGHT_BAST_AMBER	=18,
        DARK_BAST_AMBER		=19,
        ROSE_TINT			=20,
        NO_COL_STRAW		=21,
        PALE_YELLOW			=22,
        MEDIUM_YELLOW		=23,
        LIGHT_AMB			=24,
        FIRE				=25,
        ORANGE_1			=26,
        SALMON				=27,
        DEEP_PINK			=28,
        ROSE				=29,
        ROSE_PURPLE			=30,
        SURPRISE_PINK		=31,
        SPECIAL_LAVENDER	=32,
        DEEP_LAVENDER		=33,
        MIST_BLUE			=34,
        BOOSTER_BLUE		=35,
        PALE_BLUE			=36,
        LIGHT_SKY_BLUE		=37,
        NILE_BLUE			=38,
        PALE_YELLOW_GREE	=39,
        LIGHT_GREEN			=40,
        DARK_YELLOW_GREE	=41,
        TURQUOISE			=42,
        BLUE_GREEN			=43,
        KELLY_GREEN			=44,
        MEDIUM_BLUE_GREE	=45,
        LIME				=46,
        LIGHT_GRAY			=47,
        PALE_APRICOT		=48,
        ROSE_GOLD			=49,
        TRUE_PINK			=50,
        BROADWAY_PINK		 =51,
        /// <summary>
        /// The user slots occupy 52 to 56.
        /// </summary>
        USER_PRESET_1		=52,
        USER_PRESET_2		=53,
        USER_PRESET_3		=54,
        USER_PRESET_4		=55,
        USER_PRESET_5		=56,
    }

    /// <summary>
    /// PARTY is 0 and NONE is the last member, at 11. Unlike the other enums here, 0 is a real
    /// effect and not an empty value.
    /// </summary>
    public enum panel_effect : ushort {
        PARTY,
        COPCAR,
        DISCO_1,
        DISCO_2,
        TELEVISION_BW,
        TELEVISION_COL,
        PAPARAZZI,
        LIGHTNING,
        EXPLOSION,
        FIREWORKS,
        FIRE,
        NONE,
    }

    /// <summary>
    /// Numbering starts at 1, so 0 matches no member.
    /// </summary>
    public enum copcar_color{
        BLU = 1,
        ROSSO,
        ROSSO_BLU,
        BLU_BIANCO,
        ROSSO_BLU_BIANCO,
    }
}
