using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;

namespace Strings
{
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal class StringDecoder
{
    internal static Byte[] EncryptedData; internal static String[] DecodedStrings;
    static StringDecoder() { DecodedStrings = new String[144]; EncryptedData = new Byte[] { 198,194,222,204,221,199,205,223,199,205,207,192,211,211,204,213,211,213,223,201,210,208,200,201,215,193,239,198,211,213,235,221,254,255,248,250,209,236,233,255,246,234,230,232,229,230,240,224,234,242,246,254,238,243,243,233,230,246,226,188,229,242,248,243,199,152,129,142,128,138,136,164,140,144,133,130,147,149,129,197,138,148,138,141,222,156,157,147,213,135,208,156,151,131,151,157,234,184,173,170,187,189,169,237,178,172,178,181,150,174,170,162,138,183,183,173,170,186,174,142,150,150,156,180,162,164,145,187,73,89,81,89,90,124,73,65,68,107,79,82,82,66,64,114,95,89,127,108,119,108,89,81,84,123,95,66,66,82,80,98,111,105,79,92,71,33,123,122,117,113,111,110,114,84,103,119,127,126,118,75,123,108,115,104,96,112,117,98,56,69,113,102,5,30,26,10,11,28,27,26,21,17,15,14,18,55,45,43,61,43,52,54,42,43,57,47,45,36,53,51,41,59,59,54,11,7,23,15,7,3,9,30,16,44,47,53,19,52,33,55,8,52,55,45,57,42,57,46,38,7,49,35,49,50,32,24,203,197,201,206,203,194,201,195,214,240,213,204,203,198,214,220,247,218,214,216,217,218,209,216,220,199,227,212,197,196,221,218,228,198,233,231,239,232,233,224,231,237,244,205,239,241,225,214,242,250,234,252,211,254,242,252,245,246,253,244,248,227,199,240,158,159,129,135,137,156,161,140,140,130,135,132,139,130,138,145,187,151,157,139,138,140,177,156,156,146,151,148,155,146,154,129,137,167,167,188,170,140,163,163,172,166,163,181,139,166,170,164,189,190,181,188,176,171,243,243,165,182,188,189,251,188,186,186,93,69,7,72,77,66,73,0,65,75,65,77,74,66,74,66,95,83,76,77,78,76,6,18,29,127,95,82,87,67,93,90,100,89,109,120,123,106,127,121,34,113,101,101,111,117,97,102,110,126,124,57,106,112,60,85,70,71,64,66,69,66,89,56,57,14,4,15,78,7,3,30,22,6,4,65,54,14,10,2,42,23,23,13,10,26,14,93,22,28,21,2,24,80,0,85,36,46,45,45,110,59,35,109,48,38,34,52,47,43,32,101,41,62,43,42,55,48,50,46,114,60,62,113,55,48,49,59,222,216,136,132,142,204,192,194,215,199,128,206,200,203,221,241,223,214,200,213,223,203,217,157,223,210,222,208,209,210,217,208,228,255,168,231,225,251,172,244,231,247,160,242,243,247,244,234,232,239,253,253,190,246,242,189,225,246,252,247,187,255,251,230,158,142,140,199,160,128,204,139,135,134,132,131,135,132,143,197,147,149,216,138,155,147,154,221,154,156,131,133,147,147,212,135,163,172,160,189,238,161,163,186,236,128,172,174,179,163,135,170,180,181,189,186,170,158,191,190,189,166,190,165,131,167,176,180,94,78,76,122,91,66,65,76,80,90,108,72,85,83,103,77,91,85,95,92,90,108,89,73,70,90,94,86,69,116,92,84,100,108,109,109,90,125,101,108,110,86,112,101,103,115,97,97,82,116,107,109,75,111,120,124,102,118,116,82,121,122,121,112,4,31,43,1,15,1,11,8,6,49,15,20,18,2,39,13,27,21,31,28,26,44,9,16,31,18,2,8,62,24,7,1,31,59,44,40,58,42,40,30,55,46,45,32,52,62,7,45,59,53,63,60,58,10,47,56,32,6,32,53,55,35,49,49,209,155,213,147,129,128,215,156,223,140,204,200,208,194,139,222,136,198,151,194,141,194,227,213,237,250,222,199,215,219,221,209,170,248,237,250,253,230,227,227,162,234,228,187,166,167,237,246,244,188,236,185,255,191,234,252,254,250,244,177,254,248,231,225,196,187,137,138,133,138,152,185,155,147,133,168,162,180,129,151,140,158,138,170,155,139,136,148,156,148,131,223,181,155,155,128,174,152,173,187,184,170,190,158,167,183,180,168,168,160,183,235,147,168,149,184,185,177,185,169,189,144,188,184,179,185,160,156,89,102,73,78,64,74,88,66,85,84,87,15,86,78,74,66,74,87,87,77,74,90,78,19,81,92,93,0,24,6,26,4,36,58,40,74,98,96,121,105,100,111,97,115,99,39,64,75,73,35,54,33,48,39,50,37,50,84,127,126,113,123,113,53,46,37,59,14,1,0,11,1,7,77,3,14,11,16,19,18,84,11,17,23,25,18,29,19,92,16,31,28,35,4,17,7,7,42,38,40,41,42,33,40,44,55,44,40,48,34,55,45,59,41,61,48,58,51,47,46,39,62,61,48,36,46,1,59,195,218,221,204,231,203,229,195,212,194,204,200,194,135,200,204,204,222,203,209,223,205,217,157,219,215,213,223,194,222,210,220,239,249,252,251,251,234,228,249,246,243,186,174,169,240,243,242,180,236,171,183,241,237,251,178,160,163,160,160,185,207,217,217,185,136,128,140,131,142,207,143,141,140,140,132,135,137,144,128,130,143,215,145,138,146,144,148,156,151,149,137,216,159,128,152,166,133,167,233,167,161,168,168,186,237,168,181,171,171,228,177,181,251,186,188,254,185,179,168,188,183,147,176,181,191,177,248,105,68,70,93,92,64,64,67,77,14,83,85,73,85,65,108,94,94,86,77,87,75,69,19,115,67,64,93,95,84,85,65,99,100,102,121,99,123,33,125,114,46,119,100,100,42,101,112,110,115,55,117,113,120,117,115,45,118,104,97,127,101,113,113,87,31,26,28,11,10,20,29,11,17,5,5,75,19,22,12,27,23,87,20,31,22,18,53,7,17,39,20,20,87,7,16,56,61,45,59,110,46,32,63,39,34,36,56,102,53,49,43,52,50,54,62,22,48,47,41,59,61,55,113,51,57,34,60,216,196,198,196,203,193,216,151,130,224,207,207,210,194,202,209,154,201,215,214,202,159,204,220,198,219,138,145,248,216,195,149,230,226,251,253,235,225,229,227,229,163,239,239,188,167,243,224,248,182,232,252,236,242,245,238,225,250,255,255,229,222,250,227,139,135,129,141,206,131,131,138,139,141,192,128,146,147,129,136,138,143,214,172,141,154,142,221,222,211,208,157,153,144,147,144,174,235,161,167,224,154,191,168,176,227,161,162,165,168,177,171,174,251,180,182,189,180,185,185,242,188,165,165,248,150,183,182,69,94,70,93,14,67,67,78,73,70,68,1,73,82,80,11,116,84,24,76,77,90,78,29,65,67,85,82,95,81,93,80,110,76,125,108,125,123,64,100,116,102,83,105,103,117,97,37,93,110,125,106,106,74,111,120,96,51,126,126,98,55,114,122,31,5,12,71,78,35,3,10,13,22,20,77,70,11,11,2,90,25,25,26,21,95,21,19,92,94,93,81,3,25,26,20,39,46,44,105,61,58,33,32,35,49,57,97,107,106,7,42,54,55,61,58,42,48,46,125,114,61,63,37,118,49,59,32,196,207,136,207,193,221,140,222,199,208,211,200,201,201,132,133,233,206,213,212,223,205,197,157,146,221,223,197,150,209,219,192,228,239,220,232,252,232,233,249,162,192,225,239,166,232,234,233,227,187,235,252,234,191,244,242,225,231,176,231,247,251,225,240,153,203,135,135,206,135,131,158,150,207,192,147,131,132,129,140,140,158,156,217,141,138,145,144,147,129,137,209,191,179,185,128,185,191,232,186,190,170,175,164,164,186,224,169,169,180,176,229,173,179,189,183,254,186,184,180,166,186,190,182,246,191,187,166,94,11,94,72,66,90,73,94,107,77,86,64,74,78,64,5,114,84,75,77,30,118,120,115,83,94,85,114,89,66,88,81,100,44,124,41,124,106,127,98,110,117,101,33,38,115,107,37,123,117,56,80,78,63,125,121,118,97,117,98,101,82,102,103,5,25,72,10,28,10,13,25,11,13,7,65,5,8,8,9,31,24,12,22,12,95,11,20,6,27,80,56,50,87,43,29,21,122,121,10,33,35,32,40,33,55,47,51,102,48,45,49,50,123,17,29,126,55,40,41,34,32,106,126,121,32,35,34,132,219,193,199,201,194,205,195,140,192,207,204,137,198,199,198,213,206,214,205,145,216,217,201,211,212,213,223,194,152,139,214,229,229,238,224,233,195,229,227,233,202,196,188,210,226,233,245,246,250,236,252,190,254,251,248,252,231,227,177,247,229,241,181,132,132,156,201,151,138,152,205,145,150,144,145,137,149,144,128,158,219,145,151,222,140,153,145,148,211,152,158,133,131,145,145,134,164,171,168,162,239,129,172,161,171,169,175,163,134,163,160,180,175,248,249,246,187,185,177,183,167,181,181,255,148,187,160,70,79,70,14,90,15,94,72,65,76,71,79,79,93,65,5,89,84,85,84,95,81,88,29,73,3,77,101,87,69,83,80,126,120,75,102,123,97,120,68,113,77,117,109,106,72,118,82,114,114,108,124,77,111,125,126,119,70,126,120,103,98,113,92,46,35,7,26,26,38,40,62,7,16,19,8,9,9,45,33,63,3,25,20,14,19,25,41,19,1,23,20,2,36,17,25,44,3,39,58,58,42,40,4,44,53,33,45,47,35,100,45,53,40,44,121,23,27,21,51,36,50,60,56,50,119,56,60,220,206,219,193,207,221,201,141,206,202,206,202,229,200,200,201,223,216,204,214,204,159,203,212,198,219,144,230,211,213,253,241,170,254,230,237,235,233,229,227,231,231,212,233,227,167,247,240,247,246,249,235,231,178,245,249,178,180,183,177,242,248,241,230,202,133,135,157,206,138,148,132,145,151,206,193,178,143,129,197,156,146,148,156,222,136,157,142,210,157,159,133,214,158,153,133,165,185,188,172,170,225,183,253,191,156,168,158,189,246,185,134,181,182,181,188,176,171,252,179,183,182,180,162,246,163,187,245,66,74,94,76,14,102,104,13,86,76,0,84,86,67,69,81,95,104,80,88,76,90,28,81,91,93,91,17,90,95,103,64,103,102,105,123,119,53,44,45,108,108,116,33,96,104,113,107,126,53,111,124,124,86,120,109,123,125,119,97,122,120,96,97,15,25,69,26,7,11,9,6,11,0,11,76,34,2,8,0,29,26,12,28,94,17,19,9,82,18,3,2,31,16,26,16,46,107,46,38,60,111,47,44,44,53,33,50,102,36,54,32,59,47,49,54,48,127,58,50,32,115,36,57,51,119,35,48,200,139,193,199,218,202,222,203,195,192,197,143,134,247,214,202,221,201,217,212,211,214,210,218,146,241,197,214,152,228,193,216,231,234,250,240,174,225,227,249,162,229,239,244,232,227,211,236,233,255,247,244,179,204,245,249,247,248,249,242,253,183,192,244,152,140,141,157,157,161,131,205,146,145,137,143,133,142,148,132,150,219,215,217,139,140,153,143,210,149,159,131,214,148,129,135,184,174,166,189,238,186,191,168,176,227,179,164,180,177,173,166,191,152,185,183,249,171,252,168,162,183,177,165,179,247,166,186,69,95,8,92,93,74,94,94,2,83,65,82,85,80,75,87,94,21,121,85,82,107,93,79,85,86,68,66,123,86,90,84,109,110,101,108,96,123,121,126,103,113,117,72,104,113,101,105,115,127,56,76,109,122,110,61,91,87,69,98,115,101,52,98,3,31,0,73,39,43,76,34,41,48,5,15,18}; for (int index = 0; index < EncryptedData.Length; index++) { EncryptedData[index] = (Byte)(EncryptedData[index] ^ index ^ 170); } }
    private static String Decode(int slot, int offset, int length) { var text = (System.Text.Encoding.UTF8.GetString(EncryptedData, offset, length)); DecodedStrings[slot] = text; return text; }
    public static String GetString000() { return DecodedStrings[0] ?? Decode(0, 0, 9); }
    public static String GetString001() { return DecodedStrings[1] ?? Decode(1, 9, 6); }
    public static String GetString002() { return DecodedStrings[2] ?? Decode(2, 15, 33); }
    public static String GetString003() { return DecodedStrings[3] ?? Decode(3, 48, 23); }
    public static String GetString004() { return DecodedStrings[4] ?? Decode(4, 71, 37); }
    public static String GetString005() { return DecodedStrings[5] ?? Decode(5, 108, 0); }
    public static String GetString006() { return DecodedStrings[6] ?? Decode(6, 108, 11); }
    public static String GetString007() { return DecodedStrings[7] ?? Decode(7, 119, 3); }
    public static String GetString008() { return DecodedStrings[8] ?? Decode(8, 122, 11); }
    public static String GetString009() { return DecodedStrings[9] ?? Decode(9, 133, 16); }
    public static String GetString010() { return DecodedStrings[10] ?? Decode(10, 149, 24); }
    public static String GetString011() { return DecodedStrings[11] ?? Decode(11, 173, 25); }
    public static String GetString012() { return DecodedStrings[12] ?? Decode(12, 198, 7); }
    public static String GetString013() { return DecodedStrings[13] ?? Decode(13, 205, 27); }
    public static String GetString014() { return DecodedStrings[14] ?? Decode(14, 232, 8); }
    public static String GetString015() { return DecodedStrings[15] ?? Decode(15, 240, 4); }
    public static String GetString016() { return DecodedStrings[16] ?? Decode(16, 244, 5); }
    public static String GetString017() { return DecodedStrings[17] ?? Decode(17, 249, 16); }
    public static String GetString018() { return DecodedStrings[18] ?? Decode(18, 265, 17); }
    public static String GetString019() { return DecodedStrings[19] ?? Decode(19, 282, 17); }
    public static String GetString020() { return DecodedStrings[20] ?? Decode(20, 299, 19); }
    public static String GetString021() { return DecodedStrings[21] ?? Decode(21, 318, 18); }
    public static String GetString022() { return DecodedStrings[22] ?? Decode(22, 336, 16); }
    public static String GetString023() { return DecodedStrings[23] ?? Decode(23, 352, 22); }
    public static String GetString024() { return DecodedStrings[24] ?? Decode(24, 374, 27); }
    public static String GetString025() { return DecodedStrings[25] ?? Decode(25, 401, 8); }
    public static String GetString026() { return DecodedStrings[26] ?? Decode(26, 409, 8); }
    public static String GetString027() { return DecodedStrings[27] ?? Decode(27, 417, 27); }
    public static String GetString028() { return DecodedStrings[28] ?? Decode(28, 444, 4); }
    public static String GetString029() { return DecodedStrings[29] ?? Decode(29, 448, 79); }
    public static String GetString030() { return DecodedStrings[30] ?? Decode(30, 527, 53); }
    public static String GetString031() { return DecodedStrings[31] ?? Decode(31, 580, 37); }
    public static String GetString032() { return DecodedStrings[32] ?? Decode(32, 617, 26); }
    public static String GetString033() { return DecodedStrings[33] ?? Decode(33, 643, 18); }
    public static String GetString034() { return DecodedStrings[34] ?? Decode(34, 661, 15); }
    public static String GetString035() { return DecodedStrings[35] ?? Decode(35, 676, 12); }
    public static String GetString036() { return DecodedStrings[36] ?? Decode(36, 688, 11); }
    public static String GetString037() { return DecodedStrings[37] ?? Decode(37, 699, 14); }
    public static String GetString038() { return DecodedStrings[38] ?? Decode(38, 713, 12); }
    public static String GetString039() { return DecodedStrings[39] ?? Decode(39, 725, 18); }
    public static String GetString040() { return DecodedStrings[40] ?? Decode(40, 743, 14); }
    public static String GetString041() { return DecodedStrings[41] ?? Decode(41, 757, 11); }
    public static String GetString042() { return DecodedStrings[42] ?? Decode(42, 768, 22); }
    public static String GetString043() { return DecodedStrings[43] ?? Decode(43, 790, 3); }
    public static String GetString044() { return DecodedStrings[44] ?? Decode(44, 793, 20); }
    public static String GetString045() { return DecodedStrings[45] ?? Decode(45, 813, 20); }
    public static String GetString046() { return DecodedStrings[46] ?? Decode(46, 833, 12); }
    public static String GetString047() { return DecodedStrings[47] ?? Decode(47, 845, 50); }
    public static String GetString048() { return DecodedStrings[48] ?? Decode(48, 895, 9); }
    public static String GetString049() { return DecodedStrings[49] ?? Decode(49, 904, 19); }
    public static String GetString050() { return DecodedStrings[50] ?? Decode(50, 923, 22); }
    public static String GetString051() { return DecodedStrings[51] ?? Decode(51, 945, 18); }
    public static String GetString052() { return DecodedStrings[52] ?? Decode(52, 963, 10); }
    public static String GetString053() { return DecodedStrings[53] ?? Decode(53, 973, 15); }
    public static String GetString054() { return DecodedStrings[54] ?? Decode(54, 988, 14); }
    public static String GetString055() { return DecodedStrings[55] ?? Decode(55, 1002, 11); }
    public static String GetString056() { return DecodedStrings[56] ?? Decode(56, 1013, 2); }
    public static String GetString057() { return DecodedStrings[57] ?? Decode(57, 1015, 15); }
    public static String GetString058() { return DecodedStrings[58] ?? Decode(58, 1030, 28); }
    public static String GetString059() { return DecodedStrings[59] ?? Decode(59, 1058, 4); }
    public static String GetString060() { return DecodedStrings[60] ?? Decode(60, 1062, 40); }
    public static String GetString061() { return DecodedStrings[61] ?? Decode(61, 1102, 9); }
    public static String GetString062() { return DecodedStrings[62] ?? Decode(62, 1111, 10); }
    public static String GetString063() { return DecodedStrings[63] ?? Decode(63, 1121, 25); }
    public static String GetString064() { return DecodedStrings[64] ?? Decode(64, 1146, 13); }
    public static String GetString065() { return DecodedStrings[65] ?? Decode(65, 1159, 8); }
    public static String GetString066() { return DecodedStrings[66] ?? Decode(66, 1167, 20); }
    public static String GetString067() { return DecodedStrings[67] ?? Decode(67, 1187, 15); }
    public static String GetString068() { return DecodedStrings[68] ?? Decode(68, 1202, 19); }
    public static String GetString069() { return DecodedStrings[69] ?? Decode(69, 1221, 13); }
    public static String GetString070() { return DecodedStrings[70] ?? Decode(70, 1234, 8); }
    public static String GetString071() { return DecodedStrings[71] ?? Decode(71, 1242, 26); }
    public static String GetString072() { return DecodedStrings[72] ?? Decode(72, 1268, 21); }
    public static String GetString073() { return DecodedStrings[73] ?? Decode(73, 1289, 19); }
    public static String GetString074() { return DecodedStrings[74] ?? Decode(74, 1308, 18); }
    public static String GetString075() { return DecodedStrings[75] ?? Decode(75, 1326, 15); }
    public static String GetString076() { return DecodedStrings[76] ?? Decode(76, 1341, 22); }
    public static String GetString077() { return DecodedStrings[77] ?? Decode(77, 1363, 5); }
    public static String GetString078() { return DecodedStrings[78] ?? Decode(78, 1368, 2); }
    public static String GetString079() { return DecodedStrings[79] ?? Decode(79, 1370, 11); }
    public static String GetString080() { return DecodedStrings[80] ?? Decode(80, 1381, 24); }
    public static String GetString081() { return DecodedStrings[81] ?? Decode(81, 1405, 19); }
    public static String GetString082() { return DecodedStrings[82] ?? Decode(82, 1424, 17); }
    public static String GetString083() { return DecodedStrings[83] ?? Decode(83, 1441, 5); }
    public static String GetString084() { return DecodedStrings[84] ?? Decode(84, 1446, 15); }
    public static String GetString085() { return DecodedStrings[85] ?? Decode(85, 1461, 36); }
    public static String GetString086() { return DecodedStrings[86] ?? Decode(86, 1497, 21); }
    public static String GetString087() { return DecodedStrings[87] ?? Decode(87, 1518, 10); }
    public static String GetString088() { return DecodedStrings[88] ?? Decode(88, 1528, 23); }
    public static String GetString089() { return DecodedStrings[89] ?? Decode(89, 1551, 1); }
    public static String GetString090() { return DecodedStrings[90] ?? Decode(90, 1552, 8); }
    public static String GetString091() { return DecodedStrings[91] ?? Decode(91, 1560, 10); }
    public static String GetString092() { return DecodedStrings[92] ?? Decode(92, 1570, 7); }
    public static String GetString093() { return DecodedStrings[93] ?? Decode(93, 1577, 53); }
    public static String GetString094() { return DecodedStrings[94] ?? Decode(94, 1630, 42); }
    public static String GetString095() { return DecodedStrings[95] ?? Decode(95, 1672, 15); }
    public static String GetString096() { return DecodedStrings[96] ?? Decode(96, 1687, 4); }
    public static String GetString097() { return DecodedStrings[97] ?? Decode(97, 1691, 17); }
    public static String GetString098() { return DecodedStrings[98] ?? Decode(98, 1708, 17); }
    public static String GetString099() { return DecodedStrings[99] ?? Decode(99, 1725, 33); }
    public static String GetString100() { return DecodedStrings[100] ?? Decode(100, 1758, 4); }
    public static String GetString101() { return DecodedStrings[101] ?? Decode(101, 1762, 1); }
    public static String GetString102() { return DecodedStrings[102] ?? Decode(102, 1763, 18); }
    public static String GetString103() { return DecodedStrings[103] ?? Decode(103, 1781, 55); }
    public static String GetString104() { return DecodedStrings[104] ?? Decode(104, 1836, 52); }
    public static String GetString105() { return DecodedStrings[105] ?? Decode(105, 1888, 13); }
    public static String GetString106() { return DecodedStrings[106] ?? Decode(106, 1901, 6); }
    public static String GetString107() { return DecodedStrings[107] ?? Decode(107, 1907, 10); }
    public static String GetString108() { return DecodedStrings[108] ?? Decode(108, 1917, 30); }
    public static String GetString109() { return DecodedStrings[109] ?? Decode(109, 1947, 7); }
    public static String GetString110() { return DecodedStrings[110] ?? Decode(110, 1954, 5); }
    public static String GetString111() { return DecodedStrings[111] ?? Decode(111, 1959, 18); }
    public static String GetString112() { return DecodedStrings[112] ?? Decode(112, 1977, 8); }
    public static String GetString113() { return DecodedStrings[113] ?? Decode(113, 1985, 6); }
    public static String GetString114() { return DecodedStrings[114] ?? Decode(114, 1991, 9); }
    public static String GetString115() { return DecodedStrings[115] ?? Decode(115, 2000, 13); }
    public static String GetString116() { return DecodedStrings[116] ?? Decode(116, 2013, 10); }
    public static String GetString117() { return DecodedStrings[117] ?? Decode(117, 2023, 15); }
    public static String GetString118() { return DecodedStrings[118] ?? Decode(118, 2038, 22); }
    public static String GetString119() { return DecodedStrings[119] ?? Decode(119, 2060, 21); }
    public static String GetString120() { return DecodedStrings[120] ?? Decode(120, 2081, 9); }
    public static String GetString121() { return DecodedStrings[121] ?? Decode(121, 2090, 16); }
    public static String GetString122() { return DecodedStrings[122] ?? Decode(122, 2106, 44); }
    public static String GetString123() { return DecodedStrings[123] ?? Decode(123, 2150, 9); }
    public static String GetString124() { return DecodedStrings[124] ?? Decode(124, 2159, 34); }
    public static String GetString125() { return DecodedStrings[125] ?? Decode(125, 2193, 11); }
    public static String GetString126() { return DecodedStrings[126] ?? Decode(126, 2204, 2); }
    public static String GetString127() { return DecodedStrings[127] ?? Decode(127, 2206, 9); }
    public static String GetString128() { return DecodedStrings[128] ?? Decode(128, 2215, 11); }
    public static String GetString129() { return DecodedStrings[129] ?? Decode(129, 2226, 5); }
    public static String GetString130() { return DecodedStrings[130] ?? Decode(130, 2231, 21); }
    public static String GetString131() { return DecodedStrings[131] ?? Decode(131, 2252, 81); }
    public static String GetString132() { return DecodedStrings[132] ?? Decode(132, 2333, 17); }
    public static String GetString133() { return DecodedStrings[133] ?? Decode(133, 2350, 7); }
    public static String GetString134() { return DecodedStrings[134] ?? Decode(134, 2357, 16); }
    public static String GetString135() { return DecodedStrings[135] ?? Decode(135, 2373, 44); }
    public static String GetString136() { return DecodedStrings[136] ?? Decode(136, 2417, 33); }
    public static String GetString137() { return DecodedStrings[137] ?? Decode(137, 2450, 20); }
    public static String GetString138() { return DecodedStrings[138] ?? Decode(138, 2470, 4); }
    public static String GetString139() { return DecodedStrings[139] ?? Decode(139, 2474, 1); }
    public static String GetString140() { return DecodedStrings[140] ?? Decode(140, 2475, 15); }
    public static String GetString141() { return DecodedStrings[141] ?? Decode(141, 2490, 13); }
    public static String GetString142() { return DecodedStrings[142] ?? Decode(142, 2503, 2); }
    public static String GetString143() { return DecodedStrings[143] ?? Decode(143, 2505, 4); }
}
}
