// The names of the measurement server's XML protocol, shared by SVClient and the server.
// Root elements are one character long: the client dispatches on the first character of the
// root element's name (and of a child's name in lists), so every TYPE_* is a distinct letter.
// Packets from the server end with '\0'; a long packet may be sent in pieces, each one
// "SOCKET_SPECIAL SOCKET_SPLIT <piece>\0" and the last "SOCKET_SPECIAL SOCKET_SPECIAL_END <piece>\0".
// Measurement attributes (data packets, statistics) are one character: the fast parser of the
// data packet reads a single-character key, and the statistics carry the character as a value.
#if SVSERVER
namespace SVServer
{
internal
#else
public
#endif
static class SVXml
{
	// Packet framing
	public const char SOCKET_SPECIAL = '~';
	public const char SOCKET_SPLIT = '+';
	public const char SOCKET_SPECIAL_END = '!';

	// Root element types
	public const char TYPE_AUTH_REQ_CLIENT = 'A';
	public const char TYPE_AUTH_RESP_CLIENT = 'B';
	public const char TYPE_CMD = 'C';
	public const char TYPE_DATA = 'D';
	public const char TYPE_SESSION = 'E';
	public const char TYPE_SESSION_FILENAME = 'F';
	public const char TYPE_SESSION_START = 'G';
	public const char TYPE_SESSION_STOP = 'H';
	public const char TYPE_SESSION_LIST = 'I';
	public const char TYPE_SESSION_COMMENT = 'J';
	public const char TYPE_SESSION_DIRECTORY = 'K';
	public const char TYPE_LIST = 'L';
	public const char TYPE_MEASUREMENT_LIST = 'M';
	public const char TYPE_MEASUREMENT_DATA = 'N';
	public const char TYPE_SESSION_OPEN = 'O';
	public const char TYPE_SESSION_PAUSE = 'P';
	public const char TYPE_AUTH_RESP_SERVER = 'Q';
	public const char TYPE_REQ = 'R';
	public const char TYPE_STATUS = 'S';
	public const char TYPE_SUMMARY = 'T';
	public const char TYPE_USER_LIST = 'U';
	public const char TYPE_ROOT_DATA_DIRECTORY = 'V';
	public const char TYPE_USERDATA = 'W';
	public const char TYPE_DATABASE_DIRECTORY = 'X';
	public const char TYPE_REQ_STAT = 'Y';
	public const char TYPE_RESET_DATA = 'Z';
	public const char TYPE_FEEDBACK_MEASUREMENT = 'b';
	public const char TYPE_DIFFICULTY_LEVEL = 'd';
	public const char TYPE_COACH_END = 'e';
	public const char TYPE_SUMMARY_FILENAME = 'f';
	public const char TYPE_GUI_SETTING = 'g';
	public const char TYPE_TEST_LIST = 'l';
	public const char TYPE_NOTIFICATION = 'n';
	public const char TYPE_ADVANCED_CONFIG = 'o';
	public const char TYPE_COACH_PAGE = 'p';
	public const char TYPE_SREVIEW_DATA = 'r';
	public const char TYPE_SUMMARY_STAT = 's';
	public const char TYPE_TEST = 't';
	public const char TYPE_CUSTOM_DATA = 'u';
	public const char TYPE_FEATURE_VERIF_RESPONSE = 'v';
	public const char TYPE_SUMMARY_LIST = 'y';

	// Measurement attributes (one character)
	public const char ATT_ABS_HEART_RATE = 'A';
	public const char ATT_BVP = 'B';
	public const char ATT_SCL = 'C';
	public const char ATT_HEART_RATE_ERROR = 'E';
	public const char ATT_HEART_RATE = 'H';
	public const char ATT_METER_1 = 'M';
	public const char ATT_METER_2 = 'N';
	public const char ATT_SECONDS_PER_BREATH = 'Q';
	public const char ATT_HRAVERAGE = 'R';
	public const char ATT_SCLST = 'S';
	public const char ATT_TIME = 'T';
	public const char ATT_BVPAMPLITUDE = 'U';
	public const char ATT_HRV = 'V';
	public const char ATT_HRVAVERAGE = 'W';
	public const char ATT_BREATH_PACER = 'Z';

	// Other attributes
	public const string ATT_AGE = "Age";
	public const string ATT_AUTH_QUERY = "AuthQuery";
	public const string ATT_AUTH_RESPONSE = "AuthResponse";
	public const string ATT_CMD = "Cmd";
	public const string ATT_DESCRIPTION = "Description";
	public const string ATT_DEVICE = "Device";
	public const string ATT_DIRECTORY = "Directory";
	public const string ATT_DISPLAY = "Display";
	public const string ATT_FEEDBACK = "Feedback";
	public const string ATT_FILENAME = "FileName";
	public const string ATT_ICON = "Icon";
	public const string ATT_LEVEL = "Level";
	public const string ATT_POINTS = "Points";
	public const string ATT_REQ = "Req";
	public const string ATT_SEMICOLON_SEPARATED_VALUELIST = "ValueList";
	public const string ATT_SESSION_CATEGORY = "SessionCategory";
	public const string ATT_SESSION_NAME = "SessionName";
	public const string ATT_SESSION_SUBCATEGORY = "SessionSubCategory";
	public const string ATT_SESSION_SUBTYPE = "SessionSubType";
	public const string ATT_SESSION_TYPE = "SessionType";
	public const string ATT_SEX = "Sex";
	public const string ATT_STAGE = "Stage";
	public const string ATT_STATUS = "Status";
	public const string ATT_SUB_DISPLAY = "SubDisplay";
	public const string ATT_TESTNAME = "TestName";
	public const string ATT_TEXT = "Text";
	public const string ATT_TYPE = "Type";
	public const string ATT_USERNAME = "UserName";
	public const string ATT_VALUE = "Value";
	public const string ATT_VALUE_2 = "Value2";

	// Values (request names, list types, statuses)
	public const string VAL_CATEGORY = "Category";
	public const string VAL_CATEGORY_ITEM = "CategoryItem";
	public const string VAL_COACH_END = "CoachEnd";
	public const string VAL_COACH_PAGE = "CoachPage";
	public const string VAL_COACH_SECTION = "CoachSection";
	public const string VAL_COMPLETE_LEVEL = "CompleteLevel";
	public const string VAL_DEVICE = "Devices";
	public const string VAL_DIFFICULTY_LEVEL = "DifficultyLevels";
	public const string VAL_DISPLAY = "Displays";
	public const string VAL_FEEDBACK = "FeedbackTypes";
	public const string VAL_MEASUREMENT = "Measurement";
	public const string VAL_MEASUREMENTS = "Measurements";
	public const string VAL_MEASUREMENTSSTOP = "MeasurementsStop";
	public const string VAL_PACED_BREATHING_SERIES = "PacedBreathingSeries";
	public const string VAL_PROMPT_USER = "PromptUser";
	public const string VAL_PROPERTY = "Property";
	public const string VAL_SESSIONLIST = "SessionList";
	public const string VAL_SUBSESSION = "SubSession";
	public const string VAL_SUBSESSION_REVIEW_DATA = "SubSessionReviewData";
	public const string VAL_SUMMARY = "Summary";
	public const string VAL_SUMMARYLIST = "SummaryList";
	public const string VAL_TESTLIST = "TestList";
	public const string VAL_TEST_RESULTS = "TestResults";
	public const string VAL_TEST_TOTALS = "TestTotals";
	public const string VAL_USERIMPORTLIST = "UserImportList";
	public const string VAL_USERLIST = "UserList";
}
#if SVSERVER
}
#endif
