/*
 * Serves a fixed set of 374 strings, numbered 0 to 373, from one shared byte buffer, decoding each
 * from UTF-8 only when it is first asked for. Each DecodedStringN accessor holds a hard-coded byte
 * offset and byte length into EncodedData. It first checks slot N of DecodedCache with the ??
 * operator. If the slot is empty, it calls DecodeString, which decodes the slice, stores the
 * result in slot N and returns it. Both static arrays must be assigned before any accessor runs,
 * and nothing in this class assigns them.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace App.Strings {
[StructLayout (LayoutKind.Auto, CharSet = CharSet.Auto)]
internal partial class StringTable {
	/// <summary>
	/// Holds every string's UTF-8 bytes, with the slices laid end to end, so the hard-coded offsets
	/// are byte positions and not character positions. For example, slice 0 covers bytes 0 to 5 and
	/// slice 1 starts at byte 6. If a slice's byte length changes, the offset in every later
	/// accessor must move by the same amount, or those accessors will decode the wrong bytes. The
	/// buffer must hold at least 17304 bytes, the end of the last slice.
	/// </summary>
	internal static byte[] EncodedData;
	/// <summary>
	/// Caches decoded strings by index, where null means "not decoded yet". The slot number matches
	/// the number in the accessor's name and the first argument it passes to DecodeString. It must
	/// have at least 374 slots, because the highest index used is 373; a shorter array makes the
	/// highest accessors throw IndexOutOfRangeException. The shown code only ever writes non-null
	/// strings here, so once a slot is filled it stays filled.
	/// </summary>
	internal static string[] DecodedCache;
	/// <summary>
	/// Decodes bytes offset to offset+length-1 of EncodedData, caches the result under index and
	/// returns it. This is the only method that writes DecodedCache, and accessors reach it only
	/// when their slot is still null. The length is a byte count, so the returned string can have
	/// fewer chars than length whenever the slice holds multi-byte UTF-8 sequences.
	/// </summary>
	private static string DecodeString (int index,int offset,int length)
	{string value=Encoding.UTF8.GetString (EncodedData, offset, length);
		// The store must happen before the return so that the next call's ?? check finds a
		// non-null value and skips decoding. There is no lock, so two threads that miss on the
		// same slot at once will both decode it. Each writes an equal string and the later write
		// stays, so the callers may hold different but equal instances.
		DecodedCache [index]=value;
		// Returns the same reference just stored, so on one thread the first call and every later
		// call for this index yield the identical instance.
		return value;
	}
	/// <summary>
	/// All accessors share this shape and differ only in their three constants. To add a string,
	/// append its bytes to EncodedData, give it the next free index, and use the end of the
	/// previous slice as its offset.
	/// </summary>
	public static string DecodedString0 (){
		// For example, on the first call slot 0 is null, so bytes 0 through 5 (6 bytes) are
		// decoded, stored in slot 0 and returned. A second call finds slot 0 filled and returns it
		// without touching EncodedData.
		return DecodedCache [0] ?? DecodeString (0, 0, 6);
	}
	public static string DecodedString1 (){
		// Offset 6 is where slice 0 ends (0 + 6), which shows the end-to-end layout: each slice
		// starts right after the bytes of the one before it.
		return DecodedCache [1] ?? DecodeString (1, 6, 5);
	}
	public static string DecodedString2 (){
		// Starts at 11 = 6 + 5, right after slice 1. It covers 10 bytes and ends at 21, where
		// slice 3 begins.
		return DecodedCache [2] ?? DecodeString (2, 11, 10);
	}
	public static string DecodedString3 (){
		// Its 42 bytes run from 21 to 62, and slice 4 starts at 63 = 21 + 42.
		return DecodedCache [3] ?? DecodeString (3, 21, 42);
	}
	public static string DecodedString4 (){
		return DecodedCache [4] ?? DecodeString (4, 63, 20);
	}
	public static string DecodedString5 (){
		return DecodedCache [5] ?? DecodeString (5, 83, 10);
	}
	public static string DecodedString6 (){
		return DecodedCache [6] ?? DecodeString (6, 93, 18);
	}
	public static string DecodedString7 (){
		return DecodedCache [7] ?? DecodeString (7, 111, 32);
	}
	public static string DecodedString8 (){
		return DecodedCache [8] ?? DecodeString (8, 143, 36);
	}
	public static string DecodedString9 (){
		return DecodedCache [9] ?? DecodeString (9, 179, 60);
	}
	public static string DecodedString10 (){
		return DecodedCache [10] ?? DecodeString (10, 239, 32);
	}
	public static string DecodedString11 (){
		return DecodedCache [11] ?? DecodeString (11, 271, 35);
	}
	public static string DecodedString12 (){
		return DecodedCache [12] ?? DecodeString (12, 306, 42);
	}
	public static string DecodedString13 (){
		// At 1052 bytes this slice costs much more to decode than most. The cache means that cost
		// is paid once; later calls return the stored string.
		return DecodedCache [13] ?? DecodeString (13, 348, 1052);
	}
	public static string DecodedString14 (){
		// Offset 1400 = 348 + 1052, the end of slice 13. At 1194 bytes, this is the longest slice
		// in the table, and it ends at 2594, where slice 15 begins.
		return DecodedCache [14] ?? DecodeString (14, 1400, 1194);
	}
	public static string DecodedString15 (){
		return DecodedCache [15] ?? DecodeString (15, 2594, 137);
	}
	public static string DecodedString16 (){
		return DecodedCache [16] ?? DecodeString (16, 2731, 12);
	}
	public static string DecodedString17 (){
		// Offset 2743 = 2731 + 12, the end of slice 16. Its 11 bytes end at 2754.
		return DecodedCache [17] ?? DecodeString (17, 2743, 11);
	}
	public static string DecodedString18 (){
		return DecodedCache [18] ?? DecodeString (18, 2754, 103);
	}
	public static string DecodedString19 (){
		return DecodedCache [19] ?? DecodeString (19, 2857, 10);
	}
	public static string DecodedString20 (){
		return DecodedCache [20] ?? DecodeString (20, 2867, 55);
	}
	public static string DecodedString21 (){
		return DecodedCache [21] ?? DecodeString (21, 2922, 111);
	}
	public static string DecodedString22 (){
		return DecodedCache [22] ?? DecodeString (22, 3033, 99);
	}
	public static string DecodedString23 (){
		return DecodedCache [23] ?? DecodeString (23, 3132, 3);
	}
	public static string DecodedString24 (){
		return DecodedCache [24] ?? DecodeString (24, 3135, 8);
	}
	public static string DecodedString25 (){
		return DecodedCache [25] ?? DecodeString (25, 3143, 7);
	}
	public static string DecodedString26 (){
		return DecodedCache [26] ?? DecodeString (26, 3150, 97);
	}
	public static string DecodedString27 (){
		return DecodedCache [27] ?? DecodeString (27, 3247, 104);
	}
	public static string DecodedString28 (){
		return DecodedCache [28] ?? DecodeString (28, 3351, 7);
	}
	public static string DecodedString29 (){
		return DecodedCache [29] ?? DecodeString (29, 3358, 42);
	}
	public static string DecodedString30 (){
		return DecodedCache [30] ?? DecodeString (30, 3400, 123);
	}
	public static string DecodedString31 (){
		return DecodedCache [31] ?? DecodeString (31, 3523, 5);
	}
	public static string DecodedString32 (){
		return DecodedCache [32] ?? DecodeString (32, 3528, 12);
	}
	public static string DecodedString33 (){
		return DecodedCache [33] ?? DecodeString (33, 3540, 10);
	}
	public static string DecodedString34 (){
		// A one-byte slice always decodes to exactly one char: the byte itself if it is below
		// 0x80, or a single U+FFFD otherwise, since one byte cannot complete a multi-byte
		// sequence.
		return DecodedCache [34] ?? DecodeString (34, 3550, 1);
	}
	public static string DecodedString35 (){
		return DecodedCache [35] ?? DecodeString (35, 3551, 114);
	}
	public static string DecodedString36 (){
		return DecodedCache [36] ?? DecodeString (36, 3665, 139);
	}
	public static string DecodedString37 (){
		return DecodedCache [37] ?? DecodeString (37, 3804, 48);
	}
	public static string DecodedString38 (){
		return DecodedCache [38] ?? DecodeString (38, 3852, 158);
	}
	public static string DecodedString39 (){
		return DecodedCache [39] ?? DecodeString (39, 4010, 11);
	}
	public static string DecodedString40 (){
		return DecodedCache [40] ?? DecodeString (40, 4021, 11);
	}
	public static string DecodedString41 (){
		return DecodedCache [41] ?? DecodeString (41, 4032, 13);
	}
	public static string DecodedString42 (){
		return DecodedCache [42] ?? DecodeString (42, 4045, 149);
	}
	public static string DecodedString43 (){
		return DecodedCache [43] ?? DecodeString (43, 4194, 157);
	}
	public static string DecodedString44 (){
		return DecodedCache [44] ?? DecodeString (44, 4351, 51);
	}
	public static string DecodedString45 (){
		return DecodedCache [45] ?? DecodeString (45, 4402, 149);
	}
	public static string DecodedString46 (){
		return DecodedCache [46] ?? DecodeString (46, 4551, 14);
	}
	public static string DecodedString47 (){
		return DecodedCache [47] ?? DecodeString (47, 4565, 155);
	}
	public static string DecodedString48 (){
		return DecodedCache [48] ?? DecodeString (48, 4720, 27);
	}
	public static string DecodedString49 (){
		// Slice 49 is one byte at 4747, right after slice 48 (4720 + 27), so it gives one char by
		// the rule noted for slice 34.
		return DecodedCache [49] ?? DecodeString (49, 4747, 1);
	}
	public static string DecodedString50 (){
		// Two bytes can give one char (a two-byte UTF-8 sequence) or two chars (two single-byte
		// ones), which is why callers should not assume the result's Length equals the byte count
		// here.
		return DecodedCache [50] ?? DecodeString (50, 4748, 2);
	}
	public static string DecodedString51 (){
		return DecodedCache [51] ?? DecodeString (51, 4750, 7);
	}
	public static string DecodedString52 (){
		// With a length of 0, GetString returns an empty string, which is not null. It is stored
		// in slot 52, so later calls take the ?? shortcut like any other slot. Offset 4757 is not
		// read at all.
		return DecodedCache [52] ?? DecodeString (52, 4757, 0);
	}
	public static string DecodedString53 (){
		// Starts at the same offset, 4757, as slice 52, because a zero-length slice uses no bytes.
		// Its 6 bytes end at 4763.
		return DecodedCache [53] ?? DecodeString (53, 4757, 6);
	}
	public static string DecodedString54 (){
		return DecodedCache [54] ?? DecodeString (54, 4763, 21);
	}
	public static string DecodedString55 (){
		return DecodedCache [55] ?? DecodeString (55, 4784, 4);
	}
	public static string DecodedString56 (){
		return DecodedCache [56] ?? DecodeString (56, 4788, 2);
	}
	public static string DecodedString57 (){
		return DecodedCache [57] ?? DecodeString (57, 4790, 1);
	}
	public static string DecodedString58 (){
		return DecodedCache [58] ?? DecodeString (58, 4791, 36);
	}
	public static string DecodedString59 (){
		return DecodedCache [59] ?? DecodeString (59, 4827, 25);
	}
	public static string DecodedString60 (){
		return DecodedCache [60] ?? DecodeString (60, 4852, 27);
	}
	public static string DecodedString61 (){
		return DecodedCache [61] ?? DecodeString (61, 4879, 25);
	}
	public static string DecodedString62 (){
		return DecodedCache [62] ?? DecodeString (62, 4904, 32);
	}
	public static string DecodedString63 (){
		return DecodedCache [63] ?? DecodeString (63, 4936, 32);
	}
	public static string DecodedString64 (){
		return DecodedCache [64] ?? DecodeString (64, 4968, 215);
	}
	public static string DecodedString65 (){
		return DecodedCache [65] ?? DecodeString (65, 5183, 324);
	}
	public static string DecodedString66 (){
		// Offset 5507 = 5183 + 324, the end of the 324-byte slice 65. This slice's 8 bytes end at
		// 5515.
		return DecodedCache [66] ?? DecodeString (66, 5507, 8);
	}
	public static string DecodedString67 (){
		return DecodedCache [67] ?? DecodeString (67, 5515, 56);
	}
	public static string DecodedString68 (){
		return DecodedCache [68] ?? DecodeString (68, 5571, 10);
	}
	public static string DecodedString69 (){
		return DecodedCache [69] ?? DecodeString (69, 5581, 58);
	}
	public static string DecodedString70 (){
		return DecodedCache [70] ?? DecodeString (70, 5639, 103);
	}
	public static string DecodedString71 (){
		return DecodedCache [71] ?? DecodeString (71, 5742, 9);
	}
	public static string DecodedString72 (){
		return DecodedCache [72] ?? DecodeString (72, 5751, 99);
	}
	public static string DecodedString73 (){
		return DecodedCache [73] ?? DecodeString (73, 5850, 22);
	}
	public static string DecodedString74 (){
		return DecodedCache [74] ?? DecodeString (74, 5872, 3);
	}
	public static string DecodedString75 (){
		return DecodedCache [75] ?? DecodeString (75, 5875, 15);
	}
	public static string DecodedString76 (){
		return DecodedCache [76] ?? DecodeString (76, 5890, 86);
	}
	public static string DecodedString77 (){
		return DecodedCache [77] ?? DecodeString (77, 5976, 67);
	}
	public static string DecodedString78 (){
		// One byte at 6043, right after slice 77 (5976 + 67). The next slice starts at 6044.
		return DecodedCache [78] ?? DecodeString (78, 6043, 1);
	}
	public static string DecodedString79 (){
		return DecodedCache [79] ?? DecodeString (79, 6044, 6);
	}
	public static string DecodedString80 (){
		return DecodedCache [80] ?? DecodeString (80, 6050, 10);
	}
	public static string DecodedString81 (){
		return DecodedCache [81] ?? DecodeString (81, 6060, 3);
	}
	public static string DecodedString82 (){
		return DecodedCache [82] ?? DecodeString (82, 6063, 14);
	}
	public static string DecodedString83 (){
		return DecodedCache [83] ?? DecodeString (83, 6077, 18);
	}
	public static string DecodedString84 (){
		return DecodedCache [84] ?? DecodeString (84, 6095, 2);
	}
	public static string DecodedString85 (){
		return DecodedCache [85] ?? DecodeString (85, 6097, 4);
	}
	public static string DecodedString86 (){
		return DecodedCache [86] ?? DecodeString (86, 6101, 3);
	}
	public static string DecodedString87 (){
		return DecodedCache [87] ?? DecodeString (87, 6104, 1);
	}
	public static string DecodedString88 (){
		return DecodedCache [88] ?? DecodeString (88, 6105, 46);
	}
	public static string DecodedString89 (){
		return DecodedCache [89] ?? DecodeString (89, 6151, 4);
	}
	public static string DecodedString90 (){
		return DecodedCache [90] ?? DecodeString (90, 6155, 21);
	}
	public static string DecodedString91 (){
		return DecodedCache [91] ?? DecodeString (91, 6176, 1);
	}
	public static string DecodedString92 (){
		return DecodedCache [92] ?? DecodeString (92, 6177, 12);
	}
	public static string DecodedString93 (){
		return DecodedCache [93] ?? DecodeString (93, 6189, 11);
	}
	public static string DecodedString94 (){
		return DecodedCache [94] ?? DecodeString (94, 6200, 14);
	}
	public static string DecodedString95 (){
		// Three bytes can decode to between one and three chars, depending on whether they form
		// one three-byte sequence or shorter ones.
		return DecodedCache [95] ?? DecodeString (95, 6214, 3);
	}
	public static string DecodedString96 (){
		return DecodedCache [96] ?? DecodeString (96, 6217, 12);
	}
	public static string DecodedString97 (){
		return DecodedCache [97] ?? DecodeString (97, 6229, 9);
	}
	public static string DecodedString98 (){
		return DecodedCache [98] ?? DecodeString (98, 6238, 6);
	}
	public static string DecodedString99 (){
		return DecodedCache [99] ?? DecodeString (99, 6244, 33);
	}
	public static string DecodedString100 (){
		return DecodedCache [100] ?? DecodeString (100, 6277, 15);
	}
	public static string DecodedString101 (){
		return DecodedCache [101] ?? DecodeString (101, 6292, 11);
	}
	public static string DecodedString102 (){
		return DecodedCache [102] ?? DecodeString (102, 6303, 5);
	}
	public static string DecodedString103 (){
		return DecodedCache [103] ?? DecodeString (103, 6308, 15);
	}
	public static string DecodedString104 (){
		return DecodedCache [104] ?? DecodeString (104, 6323, 25);
	}
	public static string DecodedString105 (){
		return DecodedCache [105] ?? DecodeString (105, 6348, 48);
	}
	public static string DecodedString106 (){
		return DecodedCache [106] ?? DecodeString (106, 6396, 16);
	}
	public static string DecodedString107 (){
		return DecodedCache [107] ?? DecodeString (107, 6412, 8);
	}
	public static string DecodedString108 (){
		return DecodedCache [108] ?? DecodeString (108, 6420, 22);
	}
	public static string DecodedString109 (){
		return DecodedCache [109] ?? DecodeString (109, 6442, 36);
	}
	public static string DecodedString110 (){
		return DecodedCache [110] ?? DecodeString (110, 6478, 26);
	}
	public static string DecodedString111 (){
		return DecodedCache [111] ?? DecodeString (111, 6504, 29);
	}
	public static string DecodedString112 (){
		return DecodedCache [112] ?? DecodeString (112, 6533, 19);
	}
	public static string DecodedString113 (){
		// Offset 6552 = 6533 + 19, where slice 112 ends. The 26 bytes run to 6577, and slice 114
		// starts at 6578.
		return DecodedCache [113] ?? DecodeString (113, 6552, 26);
	}
	public static string DecodedString114 (){
		return DecodedCache [114] ?? DecodeString (114, 6578, 40);
	}
	public static string DecodedString115 (){
		return DecodedCache [115] ?? DecodeString (115, 6618, 19);
	}
	public static string DecodedString116 (){
		return DecodedCache [116] ?? DecodeString (116, 6637, 28);
	}
	public static string DecodedString117 (){
		return DecodedCache [117] ?? DecodeString (117, 6665, 28);
	}
	public static string DecodedString118 (){
		return DecodedCache [118] ?? DecodeString (118, 6693, 28);
	}
	public static string DecodedString119 (){
		return DecodedCache [119] ?? DecodeString (119, 6721, 26);
	}
	public static string DecodedString120 (){
		return DecodedCache [120] ?? DecodeString (120, 6747, 26);
	}
	public static string DecodedString121 (){
		return DecodedCache [121] ?? DecodeString (121, 6773, 29);
	}
	public static string DecodedString122 (){
		return DecodedCache [122] ?? DecodeString (122, 6802, 36);
	}
	public static string DecodedString123 (){
		return DecodedCache [123] ?? DecodeString (123, 6838, 20);
	}
	public static string DecodedString124 (){
		return DecodedCache [124] ?? DecodeString (124, 6858, 25);
	}
	public static string DecodedString125 (){
		return DecodedCache [125] ?? DecodeString (125, 6883, 37);
	}
	public static string DecodedString126 (){
		return DecodedCache [126] ?? DecodeString (126, 6920, 42);
	}
	public static string DecodedString127 (){
		return DecodedCache [127] ?? DecodeString (127, 6962, 13);
	}
	public static string DecodedString128 (){
		return DecodedCache [128] ?? DecodeString (128, 6975, 18);
	}
	public static string DecodedString129 (){
		return DecodedCache [129] ?? DecodeString (129, 6993, 52);
	}
	public static string DecodedString130 (){
		// Offset 7045 = 6993 + 52, the end of slice 129. After this slice come several very short
		// ones (4, 5 and 2 bytes).
		return DecodedCache [130] ?? DecodeString (130, 7045, 3);
	}
	public static string DecodedString131 (){
		return DecodedCache [131] ?? DecodeString (131, 7048, 4);
	}
	public static string DecodedString132 (){
		return DecodedCache [132] ?? DecodeString (132, 7052, 5);
	}
	public static string DecodedString133 (){
		return DecodedCache [133] ?? DecodeString (133, 7057, 2);
	}
	public static string DecodedString134 (){
		return DecodedCache [134] ?? DecodeString (134, 7059, 17);
	}
	public static string DecodedString135 (){
		return DecodedCache [135] ?? DecodeString (135, 7076, 2);
	}
	public static string DecodedString136 (){
		return DecodedCache [136] ?? DecodeString (136, 7078, 9);
	}
	public static string DecodedString137 (){
		return DecodedCache [137] ?? DecodeString (137, 7087, 35);
	}
	public static string DecodedString138 (){
		return DecodedCache [138] ?? DecodeString (138, 7122, 71);
	}
	public static string DecodedString139 (){
		// The 208 bytes run from 7193 to 7400, so slice 140 starts at 7401 = 7193 + 208.
		return DecodedCache [139] ?? DecodeString (139, 7193, 208);
	}
	public static string DecodedString140 (){
		return DecodedCache [140] ?? DecodeString (140, 7401, 2);
	}
	public static string DecodedString141 (){
		return DecodedCache [141] ?? DecodeString (141, 7403, 9);
	}
	public static string DecodedString142 (){
		return DecodedCache [142] ?? DecodeString (142, 7412, 10);
	}
	public static string DecodedString143 (){
		return DecodedCache [143] ?? DecodeString (143, 7422, 17);
	}
	public static string DecodedString144 (){
		return DecodedCache [144] ?? DecodeString (144, 7439, 13);
	}
	public static string DecodedString145 (){
		return DecodedCache [145] ?? DecodeString (145, 7452, 10);
	}
	public static string DecodedString146 (){
		return DecodedCache [146] ?? DecodeString (146, 7462, 13);
	}
	public static string DecodedString147 (){
		return DecodedCache [147] ?? DecodeString (147, 7475, 12);
	}
	public static string DecodedString148 (){
		return DecodedCache [148] ?? DecodeString (148, 7487, 9);
	}
	public static string DecodedString149 (){
		return DecodedCache [149] ?? DecodeString (149, 7496, 14);
	}
	public static string DecodedString150 (){
		return DecodedCache [150] ?? DecodeString (150, 7510, 15);
	}
	public static string DecodedString151 (){
		return DecodedCache [151] ?? DecodeString (151, 7525, 18);
	}
	public static string DecodedString152 (){
		return DecodedCache [152] ?? DecodeString (152, 7543, 12);
	}
	public static string DecodedString153 (){
		return DecodedCache [153] ?? DecodeString (153, 7555, 15);
	}
	public static string DecodedString154 (){
		// Its 255 bytes span 7570 to 7824, and slice 155 starts at 7825.
		return DecodedCache [154] ?? DecodeString (154, 7570, 255);
	}
	public static string DecodedString155 (){
		return DecodedCache [155] ?? DecodeString (155, 7825, 3);
	}
	public static string DecodedString156 (){
		return DecodedCache [156] ?? DecodeString (156, 7828, 11);
	}
	public static string DecodedString157 (){
		return DecodedCache [157] ?? DecodeString (157, 7839, 18);
	}
	public static string DecodedString158 (){
		return DecodedCache [158] ?? DecodeString (158, 7857, 16);
	}
	public static string DecodedString159 (){
		return DecodedCache [159] ?? DecodeString (159, 7873, 16);
	}
	public static string DecodedString160 (){
		return DecodedCache [160] ?? DecodeString (160, 7889, 15);
	}
	public static string DecodedString161 (){
		return DecodedCache [161] ?? DecodeString (161, 7904, 10);
	}
	public static string DecodedString162 (){
		return DecodedCache [162] ?? DecodeString (162, 7914, 11);
	}
	public static string DecodedString163 (){
		return DecodedCache [163] ?? DecodeString (163, 7925, 14);
	}
	public static string DecodedString164 (){
		return DecodedCache [164] ?? DecodeString (164, 7939, 14);
	}
	public static string DecodedString165 (){
		return DecodedCache [165] ?? DecodeString (165, 7953, 13);
	}
	public static string DecodedString166 (){
		return DecodedCache [166] ?? DecodeString (166, 7966, 19);
	}
	public static string DecodedString167 (){
		return DecodedCache [167] ?? DecodeString (167, 7985, 13);
	}
	public static string DecodedString168 (){
		return DecodedCache [168] ?? DecodeString (168, 7998, 18);
	}
	public static string DecodedString169 (){
		return DecodedCache [169] ?? DecodeString (169, 8016, 201);
	}
	public static string DecodedString170 (){
		return DecodedCache [170] ?? DecodeString (170, 8217, 9);
	}
	public static string DecodedString171 (){
		return DecodedCache [171] ?? DecodeString (171, 8226, 10);
	}
	public static string DecodedString172 (){
		return DecodedCache [172] ?? DecodeString (172, 8236, 11);
	}
	public static string DecodedString173 (){
		return DecodedCache [173] ?? DecodeString (173, 8247, 12);
	}
	public static string DecodedString174 (){
		return DecodedCache [174] ?? DecodeString (174, 8259, 12);
	}
	public static string DecodedString175 (){
		return DecodedCache [175] ?? DecodeString (175, 8271, 20);
	}
	public static string DecodedString176 (){
		return DecodedCache [176] ?? DecodeString (176, 8291, 50);
	}
	public static string DecodedString177 (){
		return DecodedCache [177] ?? DecodeString (177, 8341, 56);
	}
	public static string DecodedString178 (){
		return DecodedCache [178] ?? DecodeString (178, 8397, 90);
	}
	public static string DecodedString179 (){
		return DecodedCache [179] ?? DecodeString (179, 8487, 17);
	}
	public static string DecodedString180 (){
		return DecodedCache [180] ?? DecodeString (180, 8504, 8);
	}
	public static string DecodedString181 (){
		return DecodedCache [181] ?? DecodeString (181, 8512, 63);
	}
	public static string DecodedString182 (){
		// This 558-byte slice starts at 8575 = 8512 + 63 and ends at 9133. That is where slice 183
		// begins.
		return DecodedCache [182] ?? DecodeString (182, 8575, 558);
	}
	public static string DecodedString183 (){
		// Offset 9133 is the end of slice 182. Its 439 bytes reach 9572, the start of slice 184.
		return DecodedCache [183] ?? DecodeString (183, 9133, 439);
	}
	public static string DecodedString184 (){
		return DecodedCache [184] ?? DecodeString (184, 9572, 20);
	}
	public static string DecodedString185 (){
		return DecodedCache [185] ?? DecodeString (185, 9592, 31);
	}
	public static string DecodedString186 (){
		return DecodedCache [186] ?? DecodeString (186, 9623, 17);
	}
	public static string DecodedString187 (){
		return DecodedCache [187] ?? DecodeString (187, 9640, 4);
	}
	public static string DecodedString188 (){
		return DecodedCache [188] ?? DecodeString (188, 9644, 5);
	}
	public static string DecodedString189 (){
		return DecodedCache [189] ?? DecodeString (189, 9649, 6);
	}
	public static string DecodedString190 (){
		return DecodedCache [190] ?? DecodeString (190, 9655, 11);
	}
	public static string DecodedString191 (){
		return DecodedCache [191] ?? DecodeString (191, 9666, 38);
	}
	public static string DecodedString192 (){
		return DecodedCache [192] ?? DecodeString (192, 9704, 2);
	}
	public static string DecodedString193 (){
		return DecodedCache [193] ?? DecodeString (193, 9706, 3);
	}
	public static string DecodedString194 (){
		return DecodedCache [194] ?? DecodeString (194, 9709, 11);
	}
	public static string DecodedString195 (){
		// One byte at 9720 = 9709 + 11, right after slice 194.
		return DecodedCache [195] ?? DecodeString (195, 9720, 1);
	}
	public static string DecodedString196 (){
		return DecodedCache [196] ?? DecodeString (196, 9721, 11);
	}
	public static string DecodedString197 (){
		return DecodedCache [197] ?? DecodeString (197, 9732, 37);
	}
	public static string DecodedString198 (){
		return DecodedCache [198] ?? DecodeString (198, 9769, 16);
	}
	public static string DecodedString199 (){
		return DecodedCache [199] ?? DecodeString (199, 9785, 16);
	}
	public static string DecodedString200 (){
		return DecodedCache [200] ?? DecodeString (200, 9801, 8);
	}
	public static string DecodedString201 (){
		return DecodedCache [201] ?? DecodeString (201, 9809, 8);
	}
	public static string DecodedString202 (){
		return DecodedCache [202] ?? DecodeString (202, 9817, 36);
	}
	public static string DecodedString203 (){
		return DecodedCache [203] ?? DecodeString (203, 9853, 18);
	}
	public static string DecodedString204 (){
		return DecodedCache [204] ?? DecodeString (204, 9871, 22);
	}
	public static string DecodedString205 (){
		return DecodedCache [205] ?? DecodeString (205, 9893, 14);
	}
	public static string DecodedString206 (){
		return DecodedCache [206] ?? DecodeString (206, 9907, 42);
	}
	public static string DecodedString207 (){
		return DecodedCache [207] ?? DecodeString (207, 9949, 42);
	}
	public static string DecodedString208 (){
		return DecodedCache [208] ?? DecodeString (208, 9991, 41);
	}
	public static string DecodedString209 (){
		return DecodedCache [209] ?? DecodeString (209, 10032, 14);
	}
	public static string DecodedString210 (){
		return DecodedCache [210] ?? DecodeString (210, 10046, 15);
	}
	public static string DecodedString211 (){
		return DecodedCache [211] ?? DecodeString (211, 10061, 40);
	}
	public static string DecodedString212 (){
		return DecodedCache [212] ?? DecodeString (212, 10101, 31);
	}
	public static string DecodedString213 (){
		return DecodedCache [213] ?? DecodeString (213, 10132, 39);
	}
	public static string DecodedString214 (){
		return DecodedCache [214] ?? DecodeString (214, 10171, 26);
	}
	public static string DecodedString215 (){
		return DecodedCache [215] ?? DecodeString (215, 10197, 39);
	}
	public static string DecodedString216 (){
		return DecodedCache [216] ?? DecodeString (216, 10236, 25);
	}
	public static string DecodedString217 (){
		return DecodedCache [217] ?? DecodeString (217, 10261, 8);
	}
	public static string DecodedString218 (){
		return DecodedCache [218] ?? DecodeString (218, 10269, 24);
	}
	public static string DecodedString219 (){
		return DecodedCache [219] ?? DecodeString (219, 10293, 30);
	}
	public static string DecodedString220 (){
		return DecodedCache [220] ?? DecodeString (220, 10323, 29);
	}
	public static string DecodedString221 (){
		return DecodedCache [221] ?? DecodeString (221, 10352, 33);
	}
	public static string DecodedString222 (){
		return DecodedCache [222] ?? DecodeString (222, 10385, 23);
	}
	public static string DecodedString223 (){
		return DecodedCache [223] ?? DecodeString (223, 10408, 23);
	}
	public static string DecodedString224 (){
		return DecodedCache [224] ?? DecodeString (224, 10431, 27);
	}
	public static string DecodedString225 (){
		return DecodedCache [225] ?? DecodeString (225, 10458, 31);
	}
	public static string DecodedString226 (){
		return DecodedCache [226] ?? DecodeString (226, 10489, 24);
	}
	public static string DecodedString227 (){
		return DecodedCache [227] ?? DecodeString (227, 10513, 12);
	}
	public static string DecodedString228 (){
		// Offset 10525 = 10513 + 12, the end of slice 227. Its 18 bytes end at 10543.
		return DecodedCache [228] ?? DecodeString (228, 10525, 18);
	}
	public static string DecodedString229 (){
		return DecodedCache [229] ?? DecodeString (229, 10543, 28);
	}
	public static string DecodedString230 (){
		return DecodedCache [230] ?? DecodeString (230, 10571, 23);
	}
	public static string DecodedString231 (){
		return DecodedCache [231] ?? DecodeString (231, 10594, 21);
	}
	public static string DecodedString232 (){
		return DecodedCache [232] ?? DecodeString (232, 10615, 24);
	}
	public static string DecodedString233 (){
		return DecodedCache [233] ?? DecodeString (233, 10639, 27);
	}
	public static string DecodedString234 (){
		return DecodedCache [234] ?? DecodeString (234, 10666, 18);
	}
	public static string DecodedString235 (){
		return DecodedCache [235] ?? DecodeString (235, 10684, 24);
	}
	public static string DecodedString236 (){
		return DecodedCache [236] ?? DecodeString (236, 10708, 29);
	}
	public static string DecodedString237 (){
		return DecodedCache [237] ?? DecodeString (237, 10737, 17);
	}
	public static string DecodedString238 (){
		return DecodedCache [238] ?? DecodeString (238, 10754, 20);
	}
	public static string DecodedString239 (){
		return DecodedCache [239] ?? DecodeString (239, 10774, 17);
	}
	public static string DecodedString240 (){
		return DecodedCache [240] ?? DecodeString (240, 10791, 6);
	}
	public static string DecodedString241 (){
		return DecodedCache [241] ?? DecodeString (241, 10797, 18);
	}
	public static string DecodedString242 (){
		return DecodedCache [242] ?? DecodeString (242, 10815, 34);
	}
	public static string DecodedString243 (){
		return DecodedCache [243] ?? DecodeString (243, 10849, 25);
	}
	public static string DecodedString244 (){
		return DecodedCache [244] ?? DecodeString (244, 10874, 13);
	}
	public static string DecodedString245 (){
		return DecodedCache [245] ?? DecodeString (245, 10887, 24);
	}
	public static string DecodedString246 (){
		return DecodedCache [246] ?? DecodeString (246, 10911, 22);
	}
	public static string DecodedString247 (){
		return DecodedCache [247] ?? DecodeString (247, 10933, 30);
	}
	public static string DecodedString248 (){
		return DecodedCache [248] ?? DecodeString (248, 10963, 29);
	}
	public static string DecodedString249 (){
		return DecodedCache [249] ?? DecodeString (249, 10992, 14);
	}
	public static string DecodedString250 (){
		return DecodedCache [250] ?? DecodeString (250, 11006, 29);
	}
	public static string DecodedString251 (){
		return DecodedCache [251] ?? DecodeString (251, 11035, 19);
	}
	public static string DecodedString252 (){
		return DecodedCache [252] ?? DecodeString (252, 11054, 26);
	}
	public static string DecodedString253 (){
		return DecodedCache [253] ?? DecodeString (253, 11080, 17);
	}
	public static string DecodedString254 (){
		return DecodedCache [254] ?? DecodeString (254, 11097, 13);
	}
	public static string DecodedString255 (){
		return DecodedCache [255] ?? DecodeString (255, 11110, 14);
	}
	public static string DecodedString256 (){
		return DecodedCache [256] ?? DecodeString (256, 11124, 22);
	}
	public static string DecodedString257 (){
		return DecodedCache [257] ?? DecodeString (257, 11146, 20);
	}
	public static string DecodedString258 (){
		return DecodedCache [258] ?? DecodeString (258, 11166, 21);
	}
	public static string DecodedString259 (){
		return DecodedCache [259] ?? DecodeString (259, 11187, 20);
	}
	public static string DecodedString260 (){
		return DecodedCache [260] ?? DecodeString (260, 11207, 10);
	}
	public static string DecodedString261 (){
		// At 1169 bytes this is the second-longest slice, after slice 14. It runs from 11217 to
		// 12385.
		return DecodedCache [261] ?? DecodeString (261, 11217, 1169);
	}
	public static string DecodedString262 (){
		// Offset 12386 = 11217 + 1169, right after slice 261. Its 346 bytes end at 12732, the
		// start of slice 263.
		return DecodedCache [262] ?? DecodeString (262, 12386, 346);
	}
	public static string DecodedString263 (){
		return DecodedCache [263] ?? DecodeString (263, 12732, 94);
	}
	public static string DecodedString264 (){
		return DecodedCache [264] ?? DecodeString (264, 12826, 115);
	}
	public static string DecodedString265 (){
		return DecodedCache [265] ?? DecodeString (265, 12941, 119);
	}
	public static string DecodedString266 (){
		return DecodedCache [266] ?? DecodeString (266, 13060, 92);
	}
	public static string DecodedString267 (){
		return DecodedCache [267] ?? DecodeString (267, 13152, 102);
	}
	public static string DecodedString268 (){
		return DecodedCache [268] ?? DecodeString (268, 13254, 123);
	}
	public static string DecodedString269 (){
		return DecodedCache [269] ?? DecodeString (269, 13377, 109);
	}
	public static string DecodedString270 (){
		return DecodedCache [270] ?? DecodeString (270, 13486, 116);
	}
	public static string DecodedString271 (){
		return DecodedCache [271] ?? DecodeString (271, 13602, 89);
	}
	public static string DecodedString272 (){
		return DecodedCache [272] ?? DecodeString (272, 13691, 11);
	}
	public static string DecodedString273 (){
		return DecodedCache [273] ?? DecodeString (273, 13702, 44);
	}
	public static string DecodedString274 (){
		return DecodedCache [274] ?? DecodeString (274, 13746, 6);
	}
	public static string DecodedString275 (){
		return DecodedCache [275] ?? DecodeString (275, 13752, 11);
	}
	public static string DecodedString276 (){
		return DecodedCache [276] ?? DecodeString (276, 13763, 16);
	}
	public static string DecodedString277 (){
		return DecodedCache [277] ?? DecodeString (277, 13779, 52);
	}
	public static string DecodedString278 (){
		// Offset 13831 = 13779 + 52, where slice 277 ends. Its 171 bytes run to 14002.
		return DecodedCache [278] ?? DecodeString (278, 13831, 171);
	}
	public static string DecodedString279 (){
		return DecodedCache [279] ?? DecodeString (279, 14002, 156);
	}
	public static string DecodedString280 (){
		return DecodedCache [280] ?? DecodeString (280, 14158, 13);
	}
	public static string DecodedString281 (){
		return DecodedCache [281] ?? DecodeString (281, 14171, 39);
	}
	public static string DecodedString282 (){
		return DecodedCache [282] ?? DecodeString (282, 14210, 64);
	}
	public static string DecodedString283 (){
		return DecodedCache [283] ?? DecodeString (283, 14274, 55);
	}
	public static string DecodedString284 (){
		return DecodedCache [284] ?? DecodeString (284, 14329, 55);
	}
	public static string DecodedString285 (){
		return DecodedCache [285] ?? DecodeString (285, 14384, 10);
	}
	public static string DecodedString286 (){
		return DecodedCache [286] ?? DecodeString (286, 14394, 35);
	}
	public static string DecodedString287 (){
		return DecodedCache [287] ?? DecodeString (287, 14429, 35);
	}
	public static string DecodedString288 (){
		return DecodedCache [288] ?? DecodeString (288, 14464, 33);
	}
	public static string DecodedString289 (){
		return DecodedCache [289] ?? DecodeString (289, 14497, 150);
	}
	public static string DecodedString290 (){
		return DecodedCache [290] ?? DecodeString (290, 14647, 127);
	}
	public static string DecodedString291 (){
		return DecodedCache [291] ?? DecodeString (291, 14774, 14);
	}
	public static string DecodedString292 (){
		return DecodedCache [292] ?? DecodeString (292, 14788, 65);
	}
	public static string DecodedString293 (){
		return DecodedCache [293] ?? DecodeString (293, 14853, 7);
	}
	public static string DecodedString294 (){
		return DecodedCache [294] ?? DecodeString (294, 14860, 64);
	}
	public static string DecodedString295 (){
		return DecodedCache [295] ?? DecodeString (295, 14924, 84);
	}
	public static string DecodedString296 (){
		return DecodedCache [296] ?? DecodeString (296, 15008, 49);
	}
	public static string DecodedString297 (){
		return DecodedCache [297] ?? DecodeString (297, 15057, 108);
	}
	public static string DecodedString298 (){
		return DecodedCache [298] ?? DecodeString (298, 15165, 32);
	}
	public static string DecodedString299 (){
		return DecodedCache [299] ?? DecodeString (299, 15197, 80);
	}
	public static string DecodedString300 (){
		return DecodedCache [300] ?? DecodeString (300, 15277, 42);
	}
	public static string DecodedString301 (){
		return DecodedCache [301] ?? DecodeString (301, 15319, 51);
	}
	public static string DecodedString302 (){
		return DecodedCache [302] ?? DecodeString (302, 15370, 42);
	}
	public static string DecodedString303 (){
		return DecodedCache [303] ?? DecodeString (303, 15412, 62);
	}
	public static string DecodedString304 (){
		return DecodedCache [304] ?? DecodeString (304, 15474, 23);
	}
	public static string DecodedString305 (){
		return DecodedCache [305] ?? DecodeString (305, 15497, 50);
	}
	public static string DecodedString306 (){
		return DecodedCache [306] ?? DecodeString (306, 15547, 42);
	}
	public static string DecodedString307 (){
		// One byte at 15589 = 15547 + 42, right after slice 306. The next slice begins at 15590.
		return DecodedCache [307] ?? DecodeString (307, 15589, 1);
	}
	public static string DecodedString308 (){
		return DecodedCache [308] ?? DecodeString (308, 15590, 83);
	}
	public static string DecodedString309 (){
		return DecodedCache [309] ?? DecodeString (309, 15673, 13);
	}
	public static string DecodedString310 (){
		return DecodedCache [310] ?? DecodeString (310, 15686, 17);
	}
	public static string DecodedString311 (){
		return DecodedCache [311] ?? DecodeString (311, 15703, 8);
	}
	public static string DecodedString312 (){
		return DecodedCache [312] ?? DecodeString (312, 15711, 20);
	}
	public static string DecodedString313 (){
		return DecodedCache [313] ?? DecodeString (313, 15731, 26);
	}
	public static string DecodedString314 (){
		return DecodedCache [314] ?? DecodeString (314, 15757, 19);
	}
	public static string DecodedString315 (){
		return DecodedCache [315] ?? DecodeString (315, 15776, 10);
	}
	public static string DecodedString316 (){
		return DecodedCache [316] ?? DecodeString (316, 15786, 21);
	}
	public static string DecodedString317 (){
		return DecodedCache [317] ?? DecodeString (317, 15807, 5);
	}
	public static string DecodedString318 (){
		return DecodedCache [318] ?? DecodeString (318, 15812, 38);
	}
	public static string DecodedString319 (){
		return DecodedCache [319] ?? DecodeString (319, 15850, 5);
	}
	public static string DecodedString320 (){
		return DecodedCache [320] ?? DecodeString (320, 15855, 6);
	}
	public static string DecodedString321 (){
		return DecodedCache [321] ?? DecodeString (321, 15861, 10);
	}
	public static string DecodedString322 (){
		return DecodedCache [322] ?? DecodeString (322, 15871, 5);
	}
	public static string DecodedString323 (){
		return DecodedCache [323] ?? DecodeString (323, 15876, 8);
	}
	public static string DecodedString324 (){
		return DecodedCache [324] ?? DecodeString (324, 15884, 6);
	}
	public static string DecodedString325 (){
		return DecodedCache [325] ?? DecodeString (325, 15890, 10);
	}
	public static string DecodedString326 (){
		return DecodedCache [326] ?? DecodeString (326, 15900, 12);
	}
	public static string DecodedString327 (){
		return DecodedCache [327] ?? DecodeString (327, 15912, 23);
	}
	public static string DecodedString328 (){
		return DecodedCache [328] ?? DecodeString (328, 15935, 9);
	}
	/// <summary>
	/// Offset 15944 = 15935 + 9, the end of slice 328. Its 20 bytes end at 15964.
	/// </summary>
	public static string DecodedString329 (){
		return DecodedCache [329] ?? DecodeString (329, 15944, 20);
	}
	public static string DecodedString330 (){
		return DecodedCache [330] ?? DecodeString (330, 15964, 8);
	}
	public static string DecodedString331 (){
		return DecodedCache [331] ?? DecodeString (331, 15972, 21);
	}
	public static string DecodedString332 (){
		return DecodedCache [332] ?? DecodeString (332, 15993, 27);
	}
	public static string DecodedString333 (){
		return DecodedCache [333] ?? DecodeString (333, 16020, 18);
	}
	public static string DecodedString334 (){
		return DecodedCache [334] ?? DecodeString (334, 16038, 15);
	}
	public static string DecodedString335 (){
		return DecodedCache [335] ?? DecodeString (335, 16053, 13);
	}
	public static string DecodedString336 (){
		return DecodedCache [336] ?? DecodeString (336, 16066, 17);
	}
	public static string DecodedString337 (){
		return DecodedCache [337] ?? DecodeString (337, 16083, 14);
	}
	public static string DecodedString338 (){
		return DecodedCache [338] ?? DecodeString (338, 16097, 12);
	}
	public static string DecodedString339 (){
		return DecodedCache [339] ?? DecodeString (339, 16109, 11);
	}
	public static string DecodedString340 (){
		return DecodedCache [340] ?? DecodeString (340, 16120, 7);
	}
	public static string DecodedString341 (){
		return DecodedCache [341] ?? DecodeString (341, 16127, 8);
	}
	public static string DecodedString342 (){
		return DecodedCache [342] ?? DecodeString (342, 16135, 16);
	}
	public static string DecodedString343 (){
		return DecodedCache [343] ?? DecodeString (343, 16151, 30);
	}
	public static string DecodedString344 (){
		return DecodedCache [344] ?? DecodeString (344, 16181, 39);
	}
	public static string DecodedString345 (){
		return DecodedCache [345] ?? DecodeString (345, 16220, 22);
	}
	public static string DecodedString346 (){
		return DecodedCache [346] ?? DecodeString (346, 16242, 13);
	}
	public static string DecodedString347 (){
		return DecodedCache [347] ?? DecodeString (347, 16255, 20);
	}
	public static string DecodedString348 (){
		return DecodedCache [348] ?? DecodeString (348, 16275, 17);
	}
	public static string DecodedString349 (){
		return DecodedCache [349] ?? DecodeString (349, 16292, 15);
	}
	public static string DecodedString350 (){
		return DecodedCache [350] ?? DecodeString (350, 16307, 18);
	}
	public static string DecodedString351 (){
		return DecodedCache [351] ?? DecodeString (351, 16325, 15);
	}
	public static string DecodedString352 (){
		return DecodedCache [352] ?? DecodeString (352, 16340, 20);
	}
	public static string DecodedString353 (){
		// Its 233 bytes span 16360 to 16592, and slice 354 starts at 16593 = 16360 + 233.
		return DecodedCache [353] ?? DecodeString (353, 16360, 233);
	}
	public static string DecodedString354 (){
		return DecodedCache [354] ?? DecodeString (354, 16593, 5);
	}
	public static string DecodedString355 (){
		return DecodedCache [355] ?? DecodeString (355, 16598, 69);
	}
	public static string DecodedString356 (){
		return DecodedCache [356] ?? DecodeString (356, 16667, 5);
	}
	public static string DecodedString357 (){
		return DecodedCache [357] ?? DecodeString (357, 16672, 65);
	}
	public static string DecodedString358 (){
		return DecodedCache [358] ?? DecodeString (358, 16737, 72);
	}
	public static string DecodedString359 (){
		return DecodedCache [359] ?? DecodeString (359, 16809, 93);
	}
	public static string DecodedString360 (){
		return DecodedCache [360] ?? DecodeString (360, 16902, 10);
	}
	public static string DecodedString361 (){
		return DecodedCache [361] ?? DecodeString (361, 16912, 93);
	}
	public static string DecodedString362 (){
		// Two bytes at 17005 = 16912 + 93, right after slice 361.
		return DecodedCache [362] ?? DecodeString (362, 17005, 2);
	}
	public static string DecodedString363 (){
		return DecodedCache [363] ?? DecodeString (363, 17007, 4);
	}
	public static string DecodedString364 (){
		return DecodedCache [364] ?? DecodeString (364, 17011, 16);
	}
	public static string DecodedString365 (){
		return DecodedCache [365] ?? DecodeString (365, 17027, 26);
	}
	public static string DecodedString366 (){
		return DecodedCache [366] ?? DecodeString (366, 17053, 7);
	}
	public static string DecodedString367 (){
		return DecodedCache [367] ?? DecodeString (367, 17060, 43);
	}
	public static string DecodedString368 (){
		return DecodedCache [368] ?? DecodeString (368, 17103, 40);
	}
	public static string DecodedString369 (){
		return DecodedCache [369] ?? DecodeString (369, 17143, 21);
	}
	public static string DecodedString370 (){
		return DecodedCache [370] ?? DecodeString (370, 17164, 34);
	}
	public static string DecodedString371 (){
		return DecodedCache [371] ?? DecodeString (371, 17198, 7);
	}
	public static string DecodedString372 (){
		// Offset 17205 = 17198 + 7, the end of slice 371. Its 94 bytes end at 17299, where the
		// last slice starts.
		return DecodedCache [372] ?? DecodeString (372, 17205, 94);
	}
	public static string DecodedString373 (){
		// Index 373 is the highest slot used, which is why DecodedCache needs 374 entries. This
		// slice ends at 17299 + 5 = 17304, the smallest size EncodedData can have for this
		// accessor to succeed.
		return DecodedCache [373] ?? DecodeString (373, 17299, 5);
	}
}}
