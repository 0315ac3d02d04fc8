/*
 * Groups the legacy numeric codes used by the client, its server messages, pin pads and license
 * checks as nested enums of LegacyEnumerations, plus two static fields that mark a range of pin
 * pad types. Every member carries an explicit int value except NET_MON_OFF, so the numbers, not
 * the names, are what must stay stable. Values cast from ints only map to the intended member
 * while these numbers are unchanged; PINInitResponse, for example, casts its int code to
 * PPC_ERROR.
 */
namespace NORDETRA.Enumerations
{
    /// <summary>
    /// DCCI provide an interface to a common set of names and values
    /// that the Calbevex Core Client Software(DCCS) uses.
    /// </summary>
    public static class LegacyEnumerations
    {
        #region ENUM(S)

        /// <summary>
        /// Values jump from 3 to 99, so MiscError is not the code after InvalidPin, and a cast from
        /// 4 through 98 gives an unnamed value without error.
        /// </summary>
        public enum CustomChipRepinErrorValues : int
        {
            NoError = 0,
            CardInvalid = 1,
            InvalidCardId = 2,
            InvalidPin = 3, //Applet values
            MiscError = 99
        }
        /// <summary>
        /// Ordered from most to least severe (0 to 3), so a numeric comparison such as level &lt;=
        /// WARNING selects only errors and warnings.
        /// </summary>
        public enum LogSeverity : int
        {
            ERROR = 0,
            WARNING = 1,
            INFORMATION = 2,
            TRACE = 3
        }

        /// <summary>
        /// The hardware models occupy 1 through 5. Virtual_Pin_Pad is 0, and SCAN and FIXED sit
        /// outside that span, with FIXED far outside at 256.
        /// </summary>
        public enum PinPadTypes : int
        {
            Virtual_Pin_Pad = 0,
            Hypercom_1320 = 1,
            Hypercom_s9c = 2,
            Magtek_Intellipin = 3,
            Verifone_1000se = 4,
            Ingenico_i3070 = 5,
            SCAN = 6,
            FIXED = 256
        }

        //Real Prod client defines
        public enum LICENSE_TYPE : int
        {
            /// <summary>
            /// Values 0 through 9 are contiguous, one per licensed limit, so a new limit would take
            /// 10 rather than reuse a number.
            /// </summary>
            MaxPCDefinitions = 0,
            Max150Definitions = 1,
            Max280Definitions = 2,
            MaxSCATDefinitions = 3,
            MaxKDTDefinitions = 4,
            MaxICEDefinitions = 5,
            MaxCIMDefinitions = 6,
            MaxCustClientDefs = 7,
            MaxPCGroupDefs = 8,
            MaxPCsPerGroupDefs = 9
        }
        public enum CPR_FINAL_STATUS : int
        {
            /// <summary>
            /// Zero is also the default of an unassigned field of this type, so an unset status
            /// reads as no error.
            /// </summary>
            CPR_FINAL_STATUS_NO_ERROR = 0,
            CPR_FINAL_STATUS_REPIN_FAILED = 1,
            CPR_FINAL_STATUS_DELETED = 2,
            CPR_FINAL_STATUS_SYS_DELETED = 3,
            CPR_FINAL_STATUS_PQ = 4,
            CPR_FINAL_STATUS_ERROR_DELETED = 5,
            CPR_FINAL_STATUS_ERROR_IN_Q = 6
        }

        public enum CWI_UPDATE_TYPE : int
        {
            /// <summary>
            /// Numbering starts at 1, so default(CWI_UPDATE_TYPE), which is 0, matches no named
            /// update type.
            /// </summary>
            CWI_UPD_REISSUE = 1,
            CWI_UPD_ISSUE = 2,
            CWI_UPD_REPIN = 3,
            CWI_UPD_REENCODE = 4,
            CWI_UPD_PREPIN = 5,
            CWI_UPD_PROD_ERROR = 6
        }

        public enum MSG_CPS_CHANGE_IDATA : int
        {
            /// <summary>
            /// MSG_CPS_COMPLETE is 0, and the rest run contiguously from 100 to 114, leaving 1
            /// through 99 unnamed.
            /// </summary>
            MSG_CPS_COMPLETE = 0,
            MSG_CPS_INSERT_EXCEPTION = 100,
            MSG_CPS_INSERT_READ = 101,
            MSG_CPS_INSERT = 102,
            MSG_CPS_INSERT_REPIN = 103,
            MSG_CPS_REPIN_ERROR_MISMATCH = 104,
            MSG_CPS_REPIN_ERROR_PIN = 105,
            MSG_CPS_REPIN_ERROR_BAD = 106,
            MSG_CPS_CARD_POSITIONED = 107,
            MSG_CPS_INSERT_RETOP = 108,
            MSG_CPS_CARD_FAILED = 109,
            MSG_CPS_CARD_WARNING = 110,
            MSG_CPS_REPIN_ERROR_TRK = 111,
            MSG_CPS_READY_FOR_SC = 112,
            MSG_CPS_REPIN_NOT_NEW = 113,
            MSG_CPS_WRONG_CARD = 114
        }

        public enum MSG_FROM_SERVER : int
        {
            /// <summary>
            /// This is the only negative value; the others run from 0 to 14 without gaps, so the
            /// underlying type must stay a signed int.
            /// </summary>
            MSG_CMC_MESSAGE = -1,
            MSG_CPS_CHANGE = 0,
            MSG_CMS_CHANGE = 1,
            MSG_MESSAGE = 2,
            MSG_TRACK_DATA = 3,
            MSG_PIN_OFFSET = 4,
            MSG_CMC_CHANGE = 5,
            MSG_CMCQ_CHANGE = 6,
            MSG_PQ_CHANGE = 7,
            MSG_CMCD_CHANGE = 8,
            MSG_CPR_FINAL_STATUS = 9,
            MSG_CUSTOM_MESSAGE = 10,
            MSG_OP_ASSISTANCE = 11,
            MSG_CARD_NUMBER = 12,
            MSG_SUPER_CMC_CHANGE = 13,
            MSG_PRODUCTION_ERROR = 14
        }

        //gsiOption: Map to the the ICOMServer UDGSI
        public enum gsiOption : int
        {
            /// <summary>
            /// Options start at 1 and run without gaps up to 99, so an option of 0 is not a named
            /// member.
            /// </summary>
            VERSION = 1,
            TIMEOUT = 2,
            ACTIVITY_LOG = 3,
            SECURITY = 4,
            SD_ID = 5,
            FINANCIAL = 6,
            DEMO = 7,
            COMPRESS_DATE = 8,
            CUSTOMER_NUMBER = 9,
            KEY_RECORDS_DIST = 10,
            VISA_SECURITY = 11,
            RELEASE_NUMBER = 12,
            MASTER_KEY = 13,
            GROUPS = 14,
            PCS = 15,
            CMCS = 16,
            CMC_DEVICES = 17,
            CMC_LINKS = 18,
            CF_INFO = 19,
            CWUSERS = 20,
            CWGROUPS = 21,
            ACL_CF = 22,
            ACL_OB = 23,
            ACL_PC = 24,
            CWUSERSGROUPS = 25,
            NET_MON = 26,
            CMC_RESTART = 27,
            CMC_STOP = 28,
            PROD_QUEUES = 29,
            PQ_MON = 30,
            CMCDEV_RESTART = 31,
            PQ_MAKE = 32,
            PQ_MAKE_STOP = 33,
            ACL_USERGROUP = 34,
            PQ_CLEAR = 35,
            SERVER_SCHEDULE = 36,
            PCS_ALLOWED = 37,
            PAN_XREF = 38,
            PAN_XREF_ACTIVE = 39,
            NEW_CMC_NOTIFY = 40,
            SERVER_TYPE = 41,
            SESSION_INFO = 42,
            OPEN_COVER_INFO = 43,
            PQ_VIEW = 44,
            CWUSERSGROUPS_ALL = 45,
            CMC_REQUEST = 46,
            CMC = 47,
            EXCRYPT = 48,
            READ_CARD_INFO = 49,
            MONITOR_LTD = 50,
            QA_REJECT = 51,
            PUT_BAL_HISTORY = 52,
            GET_BAL_HISTORY = 53,
            LAST_MADE_CARD = 54,
            SUPER_CMC = 55,
            SYSTEM_TEST = 56,
            CMC_DEV_KEY = 57,
            CMCDEV_CLEAR = 58,
            SUPER_CMC_IDLE = 59,
            PIN_VERIFY = 60,
            USER_AUTO_SIGNON = 61,
            LAST_ENCODED_CARD = 62,
            OVER_REQ_ADD = 63,
            OVER_REQ_DEL = 64,
            OVER_REQ_GET = 65,
            CLEAR_OPEN_COVER = 66,
            OVER_ADD_TOKEN = 67,
            ACL_PCGROUP = 68,
            GET_FILE = 69,
            VALIDATE_TOKEN = 70,
            CHANGE_PASSWORD = 71,
            GET_CUSTOM_OPTIONS = 72,
            SEND_EMAIL = 73,
            CUSTOM_CLIENT = 74,
            LICENSE_LIMITS = 75,
            CWDATA_DIRECTORY = 76,
            ACL_OB_NAMES = 77,
            REPIN_QUEUE = 78,
            TCP_SUPPORTED = 79,
            PQ_VIEW_2 = 80,
            CWUSERSGROUPS_INFO = 81,
            GEN_NEW_OFFSET = 82,
            CLIENT_TCP_SUPPORT = 83,
            LDAP = 84,
            GEN_CVV_CVV2 = 85,
            LANGUAGE = 86,
            PQ_GetRequest = 87,
            PQ_UpdateRequest = 88,
            GROUPS_ALLOWED = 89,
            PCperGROUP_ALLOWED = 90,
            NumPCsInGROUP = 91,
            PC_INDEX = 92,
            PC_GROUP_INDEX = 93,
            CMC_INDEX = 94,
            CMC_DEVICE_INDEX = 95,
            CMC_LINK_INDEX = 96,
            PQ_INDEX = 97,
            CARDSTOCK_UPDATE = 98,
            MOVE_PQ_RECORD = 99
        }

        public enum NET_MON : int
        {
            NET_MON_ON = 0,
            /// <summary>
            /// With no explicit value, this member takes the integer after NET_MON_ON, namely 1;
            /// inserting a member between them would shift it.
            /// </summary>
            NET_MON_OFF
        }

        public enum PPC_ERROR : int
        {
            PPC_ERROR_NONE = 0, //iReturnValue, only this value is good.
            /// <summary>
            /// Codes 1 through 14 are contiguous. PINInitResponse's int constructor casts any int
            /// into this type, so a code outside 0 to 14 becomes an unnamed value rather than an
            /// error.
            /// </summary>
            PPC_ERROR_TIME_OUT = 1,
            PPC_ERROR_CANCEL = 2,
            PPC_ERROR_PIN_ERR = 3,
            PPC_ERROR_IN_USE = 4,
            PPC_ERROR_READ_ERR = 5,
            PPC_ERROR_ARG_ERR = 6,
            PPC_ERROR_FAILED = 7,
            PPC_ERROR_NO_CARD = 8,
            PPC_ERROR_BUSY = 9,
            PPC_ERROR_VERIFY = 10,
            PPC_JAM = 11,
            PPC_PP_NOT_FOUND = 12,
            PPC_ERROR_INVALID_PIN_LENGTH = 13,
            PPC_ERROR_INVALID_KEY_MODE = 14
        }

        #endregion ENUM(S)

        #region MEMBER VALUE(S)

        /// <summary>
        /// FirstPinPad (value 1) and LastPinPad (value 5) bracket the hardware models, leaving
        /// Virtual_Pin_Pad, SCAN and FIXED outside. They are public static and not readonly, so
        /// they can be reassigned at run time.
        /// </summary>
        public static PinPadTypes FirstPinPad = PinPadTypes.Hypercom_1320;
        public static PinPadTypes LastPinPad = PinPadTypes.Ingenico_i3070;

        #endregion MEMBER VALUE(S)
    }
}
