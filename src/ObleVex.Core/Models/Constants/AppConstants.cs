/*
 * Shared string and byte constants. The string group holds short codes plus a default SMS language
 * and a placeholder GUID-shaped id; the byte group holds the level values.
 */
namespace ObleVex.Core.Models.Constants;

public static class AppConstants
{
    public const string AUID = "00000000-0000-0000-0000-000000000000";
    public const string SMS_LANG_DEFAULT = "en";
    public const string L = "L";
    public const string R = "R";
    public const string P = "P";
    public const string M = "M";
    public const string N = "N";
    public const string V = "V";
    public const string K = "K";
    public const string H = "H";
    public const string U = "U";
    public const string LP = "LP";
    public const string RP = "RP";
    public const string CP = "CP";
    public const string CM = "CM";
    public const string FP = "FP";
    public const string VP = "VP";
    public const string CN = "CN";
    public const string KP = "KP";
    public const string CK = "CK";
    public const string LH = "LH";
    public const string VH = "VH";
    public const string UNKNOW = "UNKNOW";

    /// <summary>
    /// Level values run in order from FREE = 0 to MAX = 5. They use the same byte type as
    /// ISessionService.Level.
    /// </summary>
    public const byte FREE = 0;
    public const byte BASIC = 1;
    public const byte ADVANCED = 2;
    public const byte TOP = 3;
    public const byte ULTRA = 4;
    public const byte MAX = 5;
}
