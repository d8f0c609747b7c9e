/*
 * Builds the SQLite schema of the certificate database from nothing. Up first creates
 * DeathCertificates with its autoincrement key Internal_Id and seven non-null INTEGER columns: Id
 * and six flags. It then adds every name in TextColumns as a nullable TEXT column and gives every
 * name in IndexedColumns a single-column index. Last it creates DbSummaryInfos, which stands apart
 * from the certificates. The two name arrays are the shared state, and their loops must run in
 * this order. Down drops both tables.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DorisLocalDb.Migrations
{
    /// <summary>
    /// Creates both tables of the model that efcore10 targets, with every column, key and index
    /// but the two indexes that efcore10 adds itself, so a new file migrates from nothing.
    /// </summary>
    [DbContext(typeof(DeathCertificateContext))]
    [Migration("20251201000000_InitialCreate")]
    public class InitialCreate : Migration
    {
        /// <summary>
        /// The nullable TEXT columns of DeathCertificates.
        /// </summary>
        private static readonly string[] TextColumns =
        {
            "AutopsyFindings", "AutopsyWasRequested", "CauseOfDeathCodeA", "CauseOfDeathCodeB", "CauseOfDeathCodeC",
            "CauseOfDeathCodeD", "CauseOfDeathCodeE", "CauseOfDeathCodePart2", "CauseOfDeathTextA",
            "CauseOfDeathTextB", "CauseOfDeathTextC", "CauseOfDeathTextD", "CauseOfDeathTextE",
            "CauseOfDeathTextPart2", "CauseOfDeathURIA", "CauseOfDeathURIB", "CauseOfDeathURIC", "CauseOfDeathURID",
            "CauseOfDeathURIE", "CauseOfDeathURIPart2", "CertificateKey", "ClusterUnderlyingCauseOfDeathComputed",
            "ClusterUnderlyingCauseOfDeathComputedURI", "DateBirth", "DateDeath", "Errors", "EstimatedAge",
            "ExtraFields", "FetalOrInfantDeathAgeMother", "FetalOrInfantDeathBirthWeight",
            "FetalOrInfantDeathDeathWithin24h", "FetalOrInfantDeathMultiplePregnancy",
            "FetalOrInfantDeathPerinatalDescription", "FetalOrInfantDeathPregnancyWeeks",
            "FetalOrInfantDeathStillborn", "ICDMinorVersion", "ICDVersion", "IntervalA", "IntervalB", "IntervalC",
            "IntervalD", "IntervalE", "MannerOfDeath", "MannerOfDeathDateOfExternalCauseOrPoisoning",
            "MannerOfDeathDescriptionExternalCause", "MannerOfDeathPlaceOfOccuranceExternalCause",
            "MaternalDeathPregnancyContribute", "MaternalDeathTimeFromPregnancy", "MaternalDeathWasPregnant",
            "ProcessedCauseOfDeathAutoCodingMessageA", "ProcessedCauseOfDeathAutoCodingMessageB",
            "ProcessedCauseOfDeathAutoCodingMessageC", "ProcessedCauseOfDeathAutoCodingMessageD",
            "ProcessedCauseOfDeathAutoCodingMessageE", "ProcessedCauseOfDeathAutoCodingMessagePart2",
            "ProcessedCauseOfDeathCodeA", "ProcessedCauseOfDeathCodeB", "ProcessedCauseOfDeathCodeC",
            "ProcessedCauseOfDeathCodeD", "ProcessedCauseOfDeathCodeE", "ProcessedCauseOfDeathCodePart2",
            "ProcessedCauseOfDeathEntityTitleA", "ProcessedCauseOfDeathEntityTitleB",
            "ProcessedCauseOfDeathEntityTitleC", "ProcessedCauseOfDeathEntityTitleD",
            "ProcessedCauseOfDeathEntityTitleE", "ProcessedCauseOfDeathEntityTitlePart2",
            "ProcessedCauseOfDeathMatchLevelA", "ProcessedCauseOfDeathMatchLevelB",
            "ProcessedCauseOfDeathMatchLevelC", "ProcessedCauseOfDeathMatchLevelD",
            "ProcessedCauseOfDeathMatchLevelE", "ProcessedCauseOfDeathMatchLevelPart2", "ProcessedCauseOfDeathTextA",
            "ProcessedCauseOfDeathTextB", "ProcessedCauseOfDeathTextC", "ProcessedCauseOfDeathTextD",
            "ProcessedCauseOfDeathTextE", "ProcessedCauseOfDeathTextPart2", "ProcessedCauseOfDeathURIA",
            "ProcessedCauseOfDeathURIB", "ProcessedCauseOfDeathURIC", "ProcessedCauseOfDeathURID",
            "ProcessedCauseOfDeathURIE", "ProcessedCauseOfDeathURIPart2", "Reject", "Report", "Sex", "SurgeryDate",
            "SurgeryReason", "SurgeryWasPerformed", "Timestamp", "UnderlyingCauseOfDeath",
            "UnderlyingCauseOfDeathComputed", "UnderlyingCauseOfDeathComputedURI", "UnderlyingCauseOfDeathURI",
            "Validate", "Warnings"
        };

        /// <summary>
        /// Each name here gets a plain index called IX_DeathCertificates_ followed by the name.
        /// Every name must already be a column when the index loop runs: either one created in
        /// CreateTable, such as Id, Edited, Processed or TextMatchHasIssues, or one in TextColumns.
        /// Not every text column is indexed; for example, none of the line E columns and none of
        /// the URI or interval columns are listed.
        /// </summary>
        private static readonly string[] IndexedColumns =
        {
            "CauseOfDeathCodeA", "CauseOfDeathCodeB", "CauseOfDeathCodeC", "CauseOfDeathCodeD",
            "CauseOfDeathCodePart2", "CauseOfDeathTextA", "CauseOfDeathTextB", "CauseOfDeathTextC",
            "CauseOfDeathTextD", "CauseOfDeathTextPart2", "CertificateKey", "Edited", "Errors", "EstimatedAge", "Id",
            "Processed", "ProcessedCauseOfDeathCodeA", "ProcessedCauseOfDeathCodeB", "ProcessedCauseOfDeathCodeC",
            "ProcessedCauseOfDeathCodeD", "ProcessedCauseOfDeathCodePart2", "ProcessedCauseOfDeathEntityTitleA",
            "ProcessedCauseOfDeathEntityTitleB", "ProcessedCauseOfDeathEntityTitleC",
            "ProcessedCauseOfDeathEntityTitleD", "ProcessedCauseOfDeathEntityTitlePart2",
            "ProcessedCauseOfDeathMatchLevelA", "ProcessedCauseOfDeathMatchLevelB",
            "ProcessedCauseOfDeathMatchLevelC", "ProcessedCauseOfDeathMatchLevelD",
            "ProcessedCauseOfDeathMatchLevelPart2", "ProcessedCauseOfDeathTextA", "ProcessedCauseOfDeathTextB",
            "ProcessedCauseOfDeathTextC", "ProcessedCauseOfDeathTextD", "Reject", "Report", "Sex",
            "TextMatchHasIssues", "Warnings"
        };

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The table starts with only its key and flag columns. It has to exist before the two
            // loops below, because both the AddColumn and the CreateIndex calls name it.
            migrationBuilder.CreateTable(
                name: "DeathCertificates",
                columns: table => new
                {
                    Internal_Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    Preprocessed = table.Column<bool>(type: "INTEGER", nullable: false),
                    Processed = table.Column<bool>(type: "INTEGER", nullable: false),
                    ProcessedCodEdit = table.Column<bool>(type: "INTEGER", nullable: false),
                    Edited = table.Column<bool>(type: "INTEGER", nullable: false),
                    Modified = table.Column<bool>(type: "INTEGER", nullable: false),
                    TextMatchHasIssues = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The primary key is the autoincrement Internal_Id, not Id. Id is an ordinary
                    // integer column that only gets a non-unique index from IndexedColumns.
                    table.PrimaryKey("PK_DeathCertificates", x => x.Internal_Id);
                });

            // This loop must come before the index loop. Most indexed names are text columns, and
            // they do not exist until this point.
            foreach (string column in TextColumns)
            {
                // Columns are added in array order, so AutopsyFindings follows TextMatchHasIssues.
                // Every one of them is nullable, so rows that leave a field empty just store NULL.
                migrationBuilder.AddColumn<string>(name: column, table: "DeathCertificates", type: "TEXT", nullable: true);
            }

            // The indexes are created after all columns exist. A name in IndexedColumns that is no
            // column of the table makes the migration fail when it is applied.
            foreach (string column in IndexedColumns)
            {
                // For example, the column Sex gives an index named IX_DeathCertificates_Sex on
                // that column alone. CreateIndex is called without unique, so duplicate values are
                // allowed.
                migrationBuilder.CreateIndex(name: "IX_DeathCertificates_" + column, table: "DeathCertificates", column: column);
            }

            // This table has no foreign key to DeathCertificates, so nothing ties its creation
            // order to the first table. Its four counters, two flags and four language and version
            // strings are all non-null, so every row has to supply them.
            migrationBuilder.CreateTable(
                name: "DbSummaryInfos",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    NoOfTextToCodePerformed = table.Column<int>(type: "INTEGER", nullable: false),
                    NoOfTextToCodePerformedWithGoodMatch = table.Column<int>(type: "INTEGER", nullable: false),
                    NoOfTextToCodePerformedWithNoMatch = table.Column<int>(type: "INTEGER", nullable: false),
                    NoOfTextToCodePerformedWithOtherMatch = table.Column<int>(type: "INTEGER", nullable: false),
                    PreprocessingPerformed = table.Column<bool>(type: "INTEGER", nullable: false),
                    FreePostcoordinationUsedInTextProcessing = table.Column<bool>(type: "INTEGER", nullable: false),
                    LanguageUsedInPreprocessing = table.Column<string>(type: "TEXT", nullable: false),
                    LanguageUsedInProcessing = table.Column<string>(type: "TEXT", nullable: false),
                    ICDVersionUsedUsedInPreprocessing = table.Column<string>(type: "TEXT", nullable: false),
                    ICDVersionUsedInProcessing = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The summary rows take their own autoincrement Id as the key.
                    table.PrimaryKey("PK_DbSummaryInfos", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The tables are dropped in the reverse of their creation order. In SQLite, dropping a
            // table also removes its indexes, so the IX_DeathCertificates_ indexes need no drop
            // calls of their own.
            migrationBuilder.DropTable(name: "DbSummaryInfos");
            migrationBuilder.DropTable(name: "DeathCertificates");
        }
    }
}
