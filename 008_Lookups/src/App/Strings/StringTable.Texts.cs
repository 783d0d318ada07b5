using System.Text;

namespace App.Strings {
// The table's texts, written back from what their callers do with them: SQL from the statements' parameters and
// reader columns, keys and messages from their use. A slot nothing reads is blank. Each slot is as long as its
// accessor says (ASCII, so characters and UTF-8 bytes count the same).
internal partial class StringTable {
	static StringTable ()
	{
		string[] texts = {
			Blank (6),
			Blank (5),
			"SampleSets",
			Blank (42),
			Blank (20),
			Blank (10),
			Blank (18),
			Blank (32),
			Blank (36),
			Blank (60),
			"The session has no current file.",
			Blank (35),
			Blank (42),
			Blank (1052),
			Blank (1194),
			Blank (137),
			"@SampleSetID",
			Blank (11),
			Blank (103),
			"@SessionID",
			Blank (55),
			Blank (111),
			Blank (99),
			"@ID",
			Blank (8),
			Blank (7),
			Blank (97),
			Blank (104),
			"@HostID",
			Blank (42),
			Blank (123),
			"@name",
			Blank (12),
			Blank (10),
			",",
			Blank (114),
			Blank (139),
			Blank (48),
			Blank (158),
			Blank (11),
			Blank (11),
			Blank (13),
			Blank (149),
			Blank (157),
			Blank (51),
			Blank (149),
			Blank (14),
			Blank (155),
			Blank (27),
			"_",
			", ",
			"CREATE ",
			"",
			"UNIQUE",
			" INDEX IF NOT EXISTS ",
			" ON ",
			" (",
			")",
			"CREATE TABLE IF NOT EXISTS {0} ({1})",
			"PRAGMA foreign_keys = ON;",
			"PRAGMA temp_store = MEMORY;",
			"PRAGMA user_version = {0}",
			"PRAGMA page_size = 4096; VACUUM;",
			"PRAGMA locking_mode = EXCLUSIVE;",
			"SELECT Routes.ID, COUNT(RouteHosts.Hop) AS HopRowCount, COUNT(DISTINCT RouteHosts.Hop) AS DistinctHopCount FROM Routes INNER JOIN RouteHosts ON RouteHosts.Route = Routes.ID GROUP BY Routes.ID ORDER BY Routes.ID ASC;",
			"DELETE FROM RouteHosts WHERE Route = @FirstAt AND rowid NOT IN (SELECT MIN(rowid) FROM RouteHosts WHERE Route = @FirstAt GROUP BY Hop); DELETE FROM RouteHosts WHERE Route = @FirstAt AND Host NOT IN (SELECT ID FROM Hosts); DELETE FROM Routes WHERE ID = @FirstAt AND (SELECT COUNT() FROM RouteHosts WHERE Route = @FirstAt) = 0",
			"@FirstAt",
			"SELECT COUNT(*) FROM RouteHosts WHERE Route = @RouteDbID",
			"@RouteDbID",
			"SELECT MAX(Hop) FROM RouteHosts WHERE (Route = @RouteDbID)",
			"SELECT ID FROM SampleSets WHERE Route = @RouteDbID AND LENGTH(Latencies) <> (4 * @HopCount) ORDER BY ID",
			"@HopCount",
			"DELETE FROM SampleSets WHERE Route = @RouteDbID AND IFNULL(LENGTH(Latencies), 0) <> (4 * @HopCount)",
			"SessionDbSchemaVersion",
			"{0}",
			"Database file '",
			"' was written by a newer version of PingPlotter and this older version cannot open it.",
			"SELECT sql FROM sqlite_master WHERE type = 'table' AND tbl_name = '",
			"'",
			"Table ",
			" not found",
			"sql",
			" has no schema",
			"PRAGMA table_info(",
			");",
			"name",
			" , ",
			"(",
			"SELECT seq FROM sqlite_sequence WHERE name = '",
			"_old",
			"DROP TABLE IF EXISTS ",
			";",
			"ALTER TABLE ",
			" RENAME TO ",
			"CREATE TABLE \"",
			"\" (",
			"INSERT INTO ",
			") SELECT ",
			" FROM ",
			"UPDATE sqlite_sequence SET seq = ",
			" WHERE name = '",
			"DROP TABLE ",
			"_old;",
			Blank (15),
			Blank (25),
			Blank (48),
			Blank (16),
			Blank (8),
			"HubSessionAssociations",
			"Id INTEGER PRIMARY KEY AUTOINCREMENT",
			"SessionID INTEGER NOT NULL",
			"HubSessionID INTEGER NOT NULL",
			"CommentUpdateRecord",
			"CommentID INTEGER NOT NULL",
			"CommentUpdateSequenceID INTEGER NOT NULL",
			"SessionStorageFiles",
			"SessionDbID INTEGER NOT NULL",
			"CreatedTime INTEGER NOT NULL",
			"LastWritten INTEGER NOT NULL",
			"SizeLimit INTEGER NOT NULL",
			"FinalSize INTEGER NOT NULL",
			"LastObjectID INTEGER NOT NULL",
			"LastCommentUpdateID INTEGER NOT NULL",
			"SessionUniqueID TEXT",
			"FileName VARCHAR NOT NULL",
			"SessionDirectoryName VARCHAR NOT NULL",
			Blank (42),
			Blank (13),
			Blank (18),
			Blank (52),
			Blank (3),
			Blank (4),
			Blank (5),
			Blank (2),
			"ATTACH DATABASE '",
			"''",
			"' AS src;",
			Blank (35),
			Blank (71),
			Blank (208),
			Blank (2),
			"SessionID",
			Blank (10),
			Blank (17),
			"CollectorMode",
			"OriginGuid",
			"DownloadStart",
			"SentinelDbID",
			"RemoteKey",
			Blank (14),
			Blank (15),
			Blank (18),
			Blank (12),
			Blank (15),
			Blank (255),
			":ID",
			Blank (11),
			"@TargetDescription",
			"@PersistenceMode",
			Blank (16),
			"@DynamicDnsMode",
			"@RemoteKey",
			Blank (11),
			Blank (14),
			"@CollectorMode",
			"@SentinelDbID",
			"@HighestSampleSetID",
			"@LoadComplete",
			Blank (18),
			Blank (201),
			Blank (9),
			Blank (10),
			Blank (11),
			Blank (12),
			Blank (12),
			"DETACH DATABASE src;",
			Blank (50),
			Blank (56),
			Blank (90),
			Blank (17),
			Blank (8),
			Blank (63),
			Blank (558),
			Blank (439),
			Blank (20),
			Blank (31),
			Blank (17),
			"True",
			Blank (5),
			Blank (6),
			Blank (11),
			Blank (38),
			Blank (2),
			Blank (3),
			Blank (11),
			" ",
			Blank (11),
			Blank (37),
			Blank (16),
			Blank (16),
			Blank (8),
			"Sessions",
			"ID INTEGER PRIMARY KEY AUTOINCREMENT",
			"SessionID CHAR(36)",
			"TargetDescription TEXT",
			Blank (14),
			"PersistenceMode INTEGER NOT NULL DEFAULT 0",
			"AdHocLoadCycles INTEGER NOT NULL DEFAULT 0",
			"DynamicDnsMode INTEGER NOT NULL DEFAULT 0",
			"MagnetoID TEXT",
			"OriginGuid TEXT",
			"CollectorMode INTEGER NOT NULL DEFAULT 0",
			"TargetHost INTEGER DEFAULT NULL",
			"LoadComplete INTEGER NOT NULL DEFAULT 0",
			"SentinelID TEXT DEFAULT ''",
			"SentinelDbID INTEGER NOT NULL DEFAULT 0",
			Blank (25),
			Blank (8),
			"Session INTEGER NOT NULL",
			Blank (30),
			Blank (29),
			Blank (33),
			"TypeID INTEGER NOT NULL",
			"LastID INTEGER NOT NULL",
			Blank (27),
			Blank (31),
			Blank (24),
			Blank (12),
			Blank (18),
			Blank (28),
			Blank (23),
			Blank (21),
			Blank (24),
			Blank (27),
			Blank (18),
			Blank (24),
			Blank (29),
			Blank (17),
			Blank (20),
			"SessionSyncStates",
			Blank (6),
			Blank (18),
			Blank (34),
			Blank (25),
			Blank (13),
			Blank (24),
			Blank (22),
			Blank (30),
			Blank (29),
			Blank (14),
			Blank (29),
			Blank (19),
			Blank (26),
			Blank (17),
			Blank (13),
			Blank (14),
			Blank (22),
			Blank (20),
			"DatabaseKeyValueStore",
			"Key TEXT PRIMARY KEY",
			"Value TEXT",
			Blank (1169),
			Blank (346),
			Blank (94),
			Blank (115),
			Blank (119),
			Blank (92),
			Blank (102),
			Blank (123),
			Blank (109),
			Blank (116),
			Blank (89),
			Blank (11),
			"The session storage has been closed already.",
			"Target",
			"SessionFile",
			"pp5-session-lock",
			"This session is open in another PingPlotter already.",
			"SELECT ID, PersistenceMode, TargetDescription, DynamicDnsMode, RemoteKey, OriginGuid, DownloadStart, CollectorMode, SentinelDbID, LoadComplete FROM Sessions WHERE ID = {0}",
			"SELECT ID, PersistenceMode, TargetDescription, DynamicDnsMode, RemoteKey, OriginGuid, DownloadStart, CollectorMode, SentinelDbID, LoadComplete FROM Sessions",
			"LoadSession()",
			"No database files are open for session ",
			"INSERT INTO main.sqlite_sequence (name, seq) VALUES (@name, @ID)",
			"UPDATE sqlite_sequence SET seq = @ID WHERE name = @name",
			"SELECT seq FROM sqlite_sequence WHERE name = @tableName",
			"@tableName",
			"LoadHosts: reading the stored hosts",
			"MergeSamples: adding the loaded set",
			"The target host is not stored in ",
			"SELECT DISTINCT (DateTime / {0}) AS Period FROM SampleSets WHERE Session = @Session AND DateTime >= @StartTime AND DateTime < @EndTime ORDER BY Period",
			"SELECT DISTINCT (DateTime / {0}) AS Period FROM SampleSets WHERE DateTime >= @StartTime AND DateTime < @EndTime ORDER BY Period",
			"ReadRoute(...)",
			"SELECT TargetHost FROM Sessions WHERE ID = {0} AND TargetHost > 0",
			"archive",
			"SELECT ID, Hostname, Address, Alias, HostID, ObjectID FROM Hosts",
			"SELECT ID, Hostname, Address, Alias, HostID, ObjectID FROM Hosts WHERE Session = {0}",
			"UPDATE RouteHosts SET Host = {0} WHERE Host = {1}",
			"The route hops of host {1} were pointed at host {0}, since both hosts stand for the hops that gave no reply.",
			"DELETE FROM Hosts WHERE ID = {0}",
			"Host {1} was deleted: host {0} already stands for all hops that gave no replies.",
			"SELECT ID, HopHash, FirstTrace FROM Routes",
			"SELECT Host, Hop FROM RouteHosts WHERE Route = {0};",
			"SELECT MAX(ID) AS LastRouteID FROM Routes;",
			"SELECT HopHash, FirstTrace FROM Routes WHERE ID = {0} LIMIT 1;",
			"Invalid hop number {0}.",
			"Hop {0}: host {1} of route {2} is missing from {3}",
			"EnsureSamplesLoaded: loading {0} until {1}",
			"{",
			"{0}: route {1} (first seen {2}) has no id, as it has not been saved to the session.",
			"DeleteComment",
			"DeleteSampleRange",
			"Comments",
			"InsertSample (route)",
			"InsertSampleWithId (route)",
			"SaveAll: saving all",
			"UpdateHost",
			"ExceptionBundlesSaved",
			"False",
			"Download of the remote session ended: ",
			"Hosts",
			"HostID",
			"RouteHosts",
			"Route",
			"DateTime",
			"Routes",
			"FirstTrace",
			"HubSessionID",
			"CommentUpdateSequenceID",
			"CommentID",
			"SessionDirectoryName",
			"FileName",
			"DownloadStart INTEGER",
			"RemoteKey TEXT DEFAULT NULL",
			"FirstTrace INTEGER",
			"HopHash INTEGER",
			"Route INTEGER",
			"DateTime NOT NULL",
			"Latencies BLOB",
			"Host INTEGER",
			"Hop INTEGER",
			"Address",
			"Hostname",
			"ObjectID INTEGER",
			"Alias TEXT NOT NULL DEFAULT ''",
			"HostID INTEGER UNIQUE ON CONFLICT ABORT",
			"CommentID INTEGER NULL",
			"ObjectID NULL",
			"Acknowledged INTEGER",
			"CommentValue TEXT",
			"DateTime BIGINT",
			"ErrorReportBundles",
			"ObjectID UNIQUE",
			"ExceptionBundle TEXT",
			"UPDATE Sessions SET SessionID = @SessionID, TargetDescription = @TargetDescription, PersistenceMode = @PersistenceMode, DynamicDnsMode = @DynamicDnsMode, CollectorMode = @CollectorMode, LoadComplete = @LoadComplete WHERE (ID = @DbID)",
			"@DbID",
			"UPDATE Sessions SET DynamicDnsMode = @DynamicDnsMode WHERE ID = $DbID",
			"$DbID",
			"UPDATE Sessions SET LoadComplete = @LoadComplete WHERE ID = $DbID",
			"UPDATE Sessions SET PersistenceMode = @PersistenceMode WHERE ID = $DbID;",
			"UPDATE Sessions SET RemoteKey = NULL, SentinelDbID = 0, DownloadStart = 0 WHERE SessionID = '",
			"$SessionID",
			Blank (93),
			Blank (2),
			Blank (4),
			Blank (16),
			Blank (26),
			Blank (7),
			Blank (43),
			Blank (40),
			Blank (21),
			Blank (34),
			Blank (7),
			Blank (94),
			Blank (5)
		};
		EncodedData = Encoding.UTF8.GetBytes (string.Concat (texts));
		DecodedCache = new string[texts.Length];
	}

	private static string Blank (int length)
	{
		return new string (' ', length);
	}

	public static string LookupText381 () => "main";
	public static string LookupText396 () => "SELECT SessionDbID, MAX(FinalSize) FROM SessionStorageFiles WHERE FinalSize > 0 GROUP BY SessionDbID";
	public static string LookupText409 () => "@DateTime";
	public static string LookupText421 () => "@Host";
	public static string LookupText455 () => "UPDATE Sessions SET ";
	public static string LookupText456 () => " = @Value WHERE ID = @DbID";
	public static string LookupText457 () => "@Value";
	public static string LookupText458 () => "INSERT OR REPLACE INTO DatabaseKeyValueStore (Key, Value) VALUES (@Key, @Value)";
	public static string LookupText459 () => "@Key";
	public static string LookupText460 () => "\"";
	public static string LookupText461 () => "\"";
	public static string LookupText470 () => "DELETE FROM squad_summary_entry WHERE session_id = $session_id;";
	public static string LookupText475 () => "PRAGMA wal_checkpoint(";
	public static string LookupText493 () => "PRAGMA user_version";
	public static string LookupText576 () => "@Start";
	public static string LookupText577 () => "@End";
	public static string LookupText588 () => "@DownloadStart";
	public static string LookupText591 () => "{0} changed {1} rows instead of one.";
	public static string LookupText592 () => "SELECT Route FROM SampleSets WHERE DateTime >= @DateTime ORDER BY DateTime LIMIT 1";
	public static string LookupText593 () => "SELECT Route FROM SampleSets WHERE DateTime <= @DateTime ORDER BY DateTime DESC LIMIT 1";
	public static string LookupText594 () => "@Session";
	public static string LookupText595 () => "SELECT ID, Route, DateTime, Latencies FROM SampleSets WHERE ID BETWEEN @FirstID AND @LastID ORDER BY ID LIMIT @MaxCount";
	public static string LookupText596 () => "SELECT ID, Route, DateTime, Latencies FROM SampleSets WHERE ID BETWEEN @FirstID AND @LastID ORDER BY ID DESC LIMIT @MaxCount";
	public static string LookupText597 () => "@FirstID";
	public static string LookupText598 () => "@LastID";
	public static string LookupText599 () => "@MaxCount";
	public static string LookupText600 () => "SELECT s.ID, s.DateTime, s.Latencies, h.Hop FROM SampleSets s LEFT JOIN RouteHosts h ON h.Route = s.Route AND h.Host = @Host ORDER BY s.DateTime";
	public static string LookupText601 () => "SELECT ID, Route, DateTime, Latencies FROM SampleSets ORDER BY DateTime";
	public static string LookupText602 () => "SELECT SessionID FROM Sessions WHERE ID = @SessionID";
	public static string LookupText603 () => "SELECT TargetHost FROM Sessions WHERE ID = @SessionID";
	public static string LookupText604 () => "SELECT EXISTS (SELECT 1 FROM Sessions WHERE ID = @SessionID)";
	public static string LookupText605 () => "SELECT COUNT(*) FROM Sessions WHERE ID = @SessionID";
	public static string LookupText606 () => "The target's sample sets are read with one statement only.";
	public static string LookupText607 () => "SELECT ID, DateTime, Latencies, Hop FROM (SELECT s.ID, s.DateTime, s.Latencies, h.Hop FROM SampleSets s LEFT JOIN RouteHosts h ON h.Route = s.Route AND h.Host = @Host WHERE s.DateTime BETWEEN @From AND @To OR s.ID IN (SELECT ID FROM SampleSets WHERE DateTime < @From ORDER BY DateTime DESC LIMIT @Limit) ORDER BY CASE @Direction WHEN 2 THEN -s.DateTime ELSE s.DateTime END LIMIT @Filter) ORDER BY DateTime";
	public static string LookupText608 () => "@From";
	public static string LookupText609 () => "@To";
	public static string LookupText610 () => "@Limit";
	public static string LookupText611 () => "@Direction";
	public static string LookupText612 () => "@Filter";
	public static string LookupText613 () => "SELECT ID, Route, DateTime, Latencies FROM SampleSets WHERE DateTime BETWEEN @From AND @To ORDER BY DateTime LIMIT @Filter";
	public static string LookupText614 () => "SELECT ID, Route, DateTime, Latencies FROM (SELECT * FROM SampleSets WHERE DateTime BETWEEN @From AND @To OR ID IN (SELECT ID FROM SampleSets WHERE DateTime < @From ORDER BY DateTime DESC LIMIT @Limit) ORDER BY CASE @Direction WHEN 2 THEN -DateTime ELSE DateTime END LIMIT @Filter) ORDER BY DateTime";
	public static string LookupText615 () => "UPDATE Comments SET CommentID = @CommentID, CommentValue = @CommentValue, ObjectID = @ObjectID, Acknowledged = @Acknowledged, DateTime = @DateTime WHERE ID = @ID";
	public static string LookupText616 () => "@CommentID";
	public static string LookupText617 () => "@CommentValue";
	public static string LookupText618 () => "@ObjectID";
	public static string LookupText619 () => "@Acknowledged";
	public static string LookupText620 () => "@DateTime";
	public static string LookupText621 () => "DELETE FROM Comments WHERE DateTime = @DateTime";
	public static string LookupText622 () => "UPDATE Comments SET CommentID = @CommentID, ObjectID = @ObjectID WHERE ID = @ID";
	public static string LookupText623 () => "SELECT ID, DateTime, CommentValue, CommentID, ObjectID, Acknowledged FROM Comments WHERE SessionID = @ID AND DateTime BETWEEN @Start AND @End ORDER BY DateTime";
	public static string LookupText624 () => "INSERT INTO Comments (ID, SessionID, CommentValue, DateTime, CommentID, ObjectID) VALUES (@ID, @SessionID, @CommentValue, @DateTime, @CommentID, @ObjectID)";
	public static string LookupText625 () => "UPDATE Hosts SET Address = @Address, Hostname = @Hostname, Alias = @Alias, HostID = @HostID, ObjectID = @ObjectID WHERE ID = @ID";
	public static string LookupText626 () => "@Address";
	public static string LookupText627 () => "@Hostname";
	public static string LookupText628 () => "@Alias";
	public static string LookupText629 () => "UPDATE Hosts SET ObjectID = @HighestSampleSetID WHERE ID = :ID";
	public static string LookupText630 () => "SELECT ID FROM Hosts WHERE HostID = :ID AND ObjectID > @SinceObjectID";
	public static string LookupText631 () => "@SinceObjectID";
	public static string LookupText632 () => "SELECT COUNT(*) FROM SampleSets WHERE Route = :ID";
	public static string LookupText633 () => "SELECT ID, Hostname, Address, Alias, HostID, ObjectID FROM Hosts ORDER BY HostID";
	public static string LookupText634 () => "UPDATE Routes SET FirstTrace = @FirstAt WHERE ID = @ID";
	public static string LookupText635 () => "UPDATE Routes SET HopHash = @HopHash WHERE ID = @ID";
	public static string LookupText636 () => "@HopHash";
	public static string LookupText637 () => "INSERT INTO RouteHosts (Route, Host, Hop) VALUES (@Route, @Host, @Hop)";
	public static string LookupText638 () => "@Route";
	public static string LookupText639 () => "@Host";
	public static string LookupText640 () => "@Hop";
	public static string LookupText641 () => "SELECT COUNT(*) FROM SampleSets WHERE DateTime BETWEEN @Start AND @End AND ID > @SampleSetID AND Route IN (SELECT Route FROM RouteHosts WHERE Host = @Host)";
	public static string LookupText642 () => "SELECT COUNT(*) FROM SampleSets WHERE DateTime BETWEEN @From AND @To";
	public static string LookupText643 () => "SELECT ID FROM Sessions WHERE SessionID = @SessionID";
	public static string LookupText644 () => "SELECT SessionDbID, FileName, SessionDirectoryName, CreatedTime, LastWritten, SessionUniqueID, SizeLimit FROM SessionStorageFiles ORDER BY SessionDbID, CreatedTime";
	public static string LookupText645 () => "INSERT INTO Sessions (SessionID) VALUES (@SessionID)";
	public static string LookupText646 () => "SELECT COUNT(*) FROM Comments WHERE DateTime BETWEEN @From AND @To AND SessionID IN (SELECT ID FROM Sessions WHERE SessionID = @SessionID)";
	public static string LookupText647 () => "SELECT ID, Route, DateTime, Latencies FROM SampleSets WHERE DateTime BETWEEN @From AND @To AND ID > @SampleSetID ORDER BY ID";
	public static string LookupText648 () => "SELECT ID FROM SampleSets WHERE DateTime BETWEEN @From AND @To AND ID <= @SampleSetID";
	public static string LookupText649 () => "DELETE FROM Sessions WHERE SessionID = @SessionID";
	public static string LookupText650 () => "SELECT ID, Route, DateTime, Latencies FROM SampleSets WHERE ID = @SampleSetID";
	public static string LookupText651 () => "DELETE FROM SampleSets WHERE DateTime BETWEEN @From AND @To AND ID <> @SampleSetID";
	public static string LookupText652 () => "SELECT ID, Route, DateTime, Latencies FROM SampleSets WHERE ID > @SampleSetID ORDER BY ID";
	public static string LookupText653 () => "SELECT COUNT(*) FROM SampleSets WHERE ID > @SampleSetID";
	public static string LookupText654 () => "SELECT COUNT(*) FROM SampleSets";
	public static string LookupText655 () => "SELECT MIN(DateTime), MAX(DateTime) FROM SampleSets";
	public static string LookupText656 () => "SELECT ID FROM SampleSets WHERE ID >= @SampleSetID AND DateTime BETWEEN @From AND @To ORDER BY ID";
	public static string LookupText657 () => "@Key";
	public static string LookupText658 () => "SELECT Value FROM DatabaseKeyValueStore WHERE Key = @Key";
	public static string LookupText659 () => "DELETE FROM SampleSets WHERE ID = @SampleSetID";
	public static string LookupText660 () => "DELETE FROM SampleSets WHERE ID IN";
	public static string LookupText661 () => "DELETE FROM Routes WHERE ID IN";
	public static string LookupText662 () => "DELETE FROM RouteHosts WHERE Route IN";
	public static string LookupText663 () => "DELETE FROM Hosts WHERE ID IN";
	public static string LookupText664 () => "DELETE FROM Comments WHERE ID IN";
	public static string LookupText665 () => "DELETE FROM SessionStorageFiles WHERE SessionDbID IN";
	public static string LookupText666 () => "@BeforeID";
	public static string LookupText667 () => "DELETE FROM SampleSets WHERE ID < @BeforeID";
	public static string LookupText668 () => "INSERT OR REPLACE INTO ErrorReportBundles (ObjectID, ExceptionBundle) VALUES (@ObjectID, @ExceptionBundle)";
	public static string LookupText669 () => "@ObjectID";
	public static string LookupText670 () => "@ExceptionBundle";
	public static string LookupText671 () => "SELECT ObjectID, ExceptionBundle FROM ErrorReportBundles ORDER BY ObjectID";
	public static string LookupText672 () => "DELETE FROM ErrorReportBundles";
	public static string LookupText673 () => "DELETE FROM SampleSets WHERE Latencies IS NULL";
	public static string LookupText674 () => "CREATE INDEX IF NOT EXISTS SampleSets_DateTime ON SampleSets (DateTime)";
	public static string LookupText675 () => "SELECT IFNULL(MAX(ObjectID), 0) FROM Hosts";
	public static string LookupText676 () => "UPDATE Comments SET ObjectID = CommentID + ";
	public static string LookupText677 () => "DELETE FROM SampleSets WHERE Route NOT IN (SELECT ID FROM Routes)";
	public static string LookupText678 () => "VACUUM";
	public static string LookupText679 () => "{0} sample sets without a route were removed; the database could not be compacted: {1}";
	public static string LookupText680 () => "INSERT OR IGNORE INTO Hosts SELECT * FROM src.Hosts";
	public static string LookupText681 () => "INSERT OR IGNORE INTO Routes SELECT * FROM src.Routes";
	public static string LookupText682 () => "INSERT INTO RouteHosts SELECT * FROM src.RouteHosts WHERE Route NOT IN (SELECT Route FROM RouteHosts)";
	public static string LookupText683 () => "A database cannot take the session's data from itself.";
	public static string LookupText684 () => "DELETE FROM Sessions WHERE ID <> ";
	public static string LookupText685 () => "SELECT MAX(ID) FROM Hosts";
	public static string LookupText686 () => "SELECT MAX(ID) FROM Routes";
	public static string LookupText687 () => "SELECT MAX(ID) FROM SampleSets";
	public static string LookupText688 () => "SELECT MAX(ID) FROM Comments";
	public static string LookupText689 () => "SELECT MIN(ID) FROM SampleSets";
	public static string LookupText690 () => "@StartTime";
	public static string LookupText691 () => "@EndTime";
	public static string LookupText692 () => "SELECT ID, HopHash, FirstTrace FROM Routes WHERE Session = {0} ORDER BY FirstTrace DESC LIMIT {1}";
	public static string LookupText693 () => "SELECT ID, HopHash, FirstTrace FROM Routes ORDER BY FirstTrace DESC LIMIT {0}";
	public static string LookupText694 () => "SELECT HopHash, FirstTrace FROM Routes WHERE ID = {0}";
	public static string LookupText695 () => "SELECT COUNT(*) FROM SampleSets";
	public static string LookupText696 () => "The comments' groups could not be saved.";
	public static string LookupText697 () => "DELETE FROM Comments WHERE ID = @ID";
	public static string LookupText698 () => "DELETE FROM SampleSets WHERE DateTime BETWEEN @From AND @To";
	public static string LookupText699 () => "SELECT ID, DateTime, Latencies, Route FROM SampleSets WHERE DateTime > @After ORDER BY DateTime LIMIT 1";
	public static string LookupText700 () => "@After";
	public static string LookupText701 () => "DeleteSamples (route in memory)";
	public static string LookupText702 () => "The route {0} of the sample set after the deleted ones was not found.";
	public static string LookupText703 () => "DeleteSamples (stored route)";
	public static string LookupText704 () => "The route of the sample set after the deleted ones has no hops.";
	public static string LookupText705 () => "DeleteSamples (next route)";
	public static string LookupText706 () => "DeleteSamples (gap)";
	public static string LookupText707 () => "The session's database could not be copied to its file.";
	public static string LookupText708 () => "UPDATE Sessions SET TargetHost = @TargetHost WHERE ID = $DbID";
	public static string LookupText709 () => "@TargetHost";
	public static string LookupText710 () => "ExceptionBundle";
	public static string LookupText711 () => "A stored exception bundle could not be read.";
	public static string LookupText712 () => "UPDATE Sessions SET RemoteKey = @RemoteKey, SentinelDbID = @SentinelDbID, CollectorMode = @CollectorMode, DownloadStart = @DownloadStart WHERE SessionID = $SessionID";
	public static string LookupText713 () => "UPDATE sqlite_sequence SET seq = @ID WHERE name = @name";
	public static string LookupText714 () => "Sample set {0} was saved already; {1}.";
	public static string LookupText715 () => "it is not saved again";
	public static string LookupText716 () => "A sample set that was saved already is not saved again.";
	public static string LookupText719 () => "DELETE FROM squad_summary_entry WHERE squad_summary_id IN (SELECT squad_summary_id FROM squad_summary WHERE squad_id = $squad_id); DELETE FROM squad_summary WHERE squad_id = $squad_id; DELETE FROM squad_session WHERE squad_id = $squad_id;";
	public static string GetCachedText754 () => "INSERT INTO squad_summary_entry(squad_summary_id, session_id, host_id) VALUES($squad_summary_id, $session_id, $host_id);";
	public static string GetCachedText762 () => "INSERT INTO SampleSets (Route, DateTime, Latencies) VALUES (@Route, @DateTime, @Latencies)";
	public static string GetCachedText763 () => "@DateTime";
	public static string GetCachedText764 () => "@Latencies";
	public static string GetCachedText765 () => "INSERT INTO SampleSets (ID, Route, DateTime, Latencies) VALUES (@DbID, @Route, @DateTime, @Latencies)";
	public static string GetCachedText766 () => "INSERT OR IGNORE INTO Hosts (Address, Hostname, Alias, HostID, ObjectID) VALUES (@Address, @Hostname, @Alias, @HostID, @ObjectID)";
	public static string GetCachedText767 () => "SELECT ID FROM Hosts WHERE HostID = @HostID";
	public static string GetCachedText768 () => "INSERT INTO Routes (HopHash, FirstTrace) VALUES (@HopHash, @FirstAt)";
}}
