/*
 * Defines one schema migration for the death-certificate database. Up adds two non-unique indexes
 * to the DeathCertificates table, one on Modified and one on ProcessedCodEdit, and Down drops
 * those same two indexes. BuildTargetModel records the whole model as it stands once this
 * migration is applied, covering the DeathCertificates and DbSummaryInfos tables. Entity Framework
 * compares against that snapshot when it generates the next migration, so the snapshot must agree
 * with what Up produces. The DbContext and Migration attributes on the class bind the migration to
 * DeathCertificateContext and give it the identifier by which applied migrations are ordered and
 * recorded.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DorisLocalDb.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DeathCertificateContext))]
    [Migration("20251202133039_efcore10")]
    public class efcore10 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The name follows the IX_<table>_<column> pattern and matches the
            // HasIndex("Modified") entry in the target model below. If the name or column here
            // drifts from that entry, the database and the snapshot disagree, and a later
            // generated migration will try to drop and recreate the index. No unique flag is
            // passed, so duplicate values are allowed. A boolean column needs that, since it can
            // hold only two distinct values across many rows.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_Modified",
                table: "DeathCertificates",
                column: "Modified");

            // The same pattern applies to ProcessedCodEdit, which is also a bool stored as
            // INTEGER. The two CreateIndex calls are independent, so their order does not matter,
            // and neither one changes any row data.
            migrationBuilder.CreateIndex(
                name: "IX_DeathCertificates_ProcessedCodEdit",
                table: "DeathCertificates",
                column: "ProcessedCodEdit");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down reverses Up by index name, so these names must equal the ones passed to
            // CreateIndex, or the rollback fails when the named index is not found. Only the index
            // is removed; the Modified column and its values stay in the table.
            migrationBuilder.DropIndex(
                name: "IX_DeathCertificates_Modified",
                table: "DeathCertificates");

            // Dropping this index after the Modified one is arbitrary, because neither index
            // depends on the other.
            migrationBuilder.DropIndex(
                name: "IX_DeathCertificates_ProcessedCodEdit",
                table: "DeathCertificates");
        }

        /// <summary>
        /// Supplies the model snapshot tied to this migration. It is read by the migrations tooling
        /// and emits no SQL. Editing it changes what later migration diffs compare against, not the
        /// database itself.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // The ProductVersion annotation records the tooling version the snapshot was written
            // with and carries no schema change.
            modelBuilder
                .HasAnnotation("ProductVersion", "10.0.0");

            // Entities are named by string rather than by CLR type, so the snapshot does not
            // depend on the current shape of the DeathCertificateEntity class.
            modelBuilder.Entity("DorisLocalDb.DeathCertificateEntity", b =>
                {
                    // Internal_Id is the primary key (see HasKey below) and is generated on
                    // insert. A new entity left with the default zero is treated as unset, and the
                    // database assigns the value. The separate Id property further down is an
                    // ordinary integer that is neither generated nor unique.
                    b.Property<int>("Internal_Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // None of this entity's string properties has IsRequired, and nullable
                    // annotations are disabled in the file, so each one maps to a nullable TEXT
                    // column. Compare the summary entity below, whose strings are marked required.
                    b.Property<string>("AutopsyFindings")
                        .HasColumnType("TEXT");

                    b.Property<string>("AutopsyWasRequested")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathCodeA")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathCodeB")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathCodeC")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathCodeD")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathCodeE")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathCodePart2")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathTextA")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathTextB")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathTextC")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathTextD")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathTextE")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathTextPart2")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathURIA")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathURIB")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathURIC")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathURID")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathURIE")
                        .HasColumnType("TEXT");

                    b.Property<string>("CauseOfDeathURIPart2")
                        .HasColumnType("TEXT");

                    b.Property<string>("CertificateKey")
                        .HasColumnType("TEXT");

                    b.Property<string>("ClusterUnderlyingCauseOfDeathComputed")
                        .HasColumnType("TEXT");

                    b.Property<string>("ClusterUnderlyingCauseOfDeathComputedURI")
                        .HasColumnType("TEXT");

                    // DateBirth and DateDeath are strings in TEXT columns, so any ordering or
                    // range filter on them compares text character by character, not as dates. For
                    // example, "9" sorts after "10".
                    b.Property<string>("DateBirth")
                        .HasColumnType("TEXT");

                    b.Property<string>("DateDeath")
                        .HasColumnType("TEXT");

                    // Edited and the other bool properties map to INTEGER columns. They are
                    // non-nullable because the CLR type is a plain bool, so every row holds a
                    // value.
                    b.Property<bool>("Edited")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Errors")
                        .HasColumnType("TEXT");

                    b.Property<string>("EstimatedAge")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExtraFields")
                        .HasColumnType("TEXT");

                    b.Property<string>("FetalOrInfantDeathAgeMother")
                        .HasColumnType("TEXT");

                    b.Property<string>("FetalOrInfantDeathBirthWeight")
                        .HasColumnType("TEXT");

                    b.Property<string>("FetalOrInfantDeathDeathWithin24h")
                        .HasColumnType("TEXT");

                    b.Property<string>("FetalOrInfantDeathMultiplePregnancy")
                        .HasColumnType("TEXT");

                    b.Property<string>("FetalOrInfantDeathPerinatalDescription")
                        .HasColumnType("TEXT");

                    b.Property<string>("FetalOrInfantDeathPregnancyWeeks")
                        .HasColumnType("TEXT");

                    b.Property<string>("FetalOrInfantDeathStillborn")
                        .HasColumnType("TEXT");

                    b.Property<string>("ICDMinorVersion")
                        .HasColumnType("TEXT");

                    b.Property<string>("ICDVersion")
                        .HasColumnType("TEXT");

                    // Id is distinct from the Internal_Id key. It gets a plain index below but no
                    // unique constraint, so two rows may carry the same Id.
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<string>("IntervalA")
                        .HasColumnType("TEXT");

                    b.Property<string>("IntervalB")
                        .HasColumnType("TEXT");

                    b.Property<string>("IntervalC")
                        .HasColumnType("TEXT");

                    b.Property<string>("IntervalD")
                        .HasColumnType("TEXT");

                    b.Property<string>("IntervalE")
                        .HasColumnType("TEXT");

                    b.Property<string>("MannerOfDeath")
                        .HasColumnType("TEXT");

                    b.Property<string>("MannerOfDeathDateOfExternalCauseOrPoisoning")
                        .HasColumnType("TEXT");

                    b.Property<string>("MannerOfDeathDescriptionExternalCause")
                        .HasColumnType("TEXT");

                    b.Property<string>("MannerOfDeathPlaceOfOccuranceExternalCause")
                        .HasColumnType("TEXT");

                    b.Property<string>("MaternalDeathPregnancyContribute")
                        .HasColumnType("TEXT");

                    b.Property<string>("MaternalDeathTimeFromPregnancy")
                        .HasColumnType("TEXT");

                    b.Property<string>("MaternalDeathWasPregnant")
                        .HasColumnType("TEXT");

                    // Modified is one of the two columns that Up indexes.
                    b.Property<bool>("Modified")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Preprocessed")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Processed")
                        .HasColumnType("INTEGER");

                    // The Processed* groups repeat the A to E and Part2 suffixes. Only some of
                    // these columns receive an index below; for example, the E variants and the
                    // AutoCodingMessage columns have none. A filter on an unindexed one scans the
                    // whole table.
                    b.Property<string>("ProcessedCauseOfDeathAutoCodingMessageA")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathAutoCodingMessageB")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathAutoCodingMessageC")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathAutoCodingMessageD")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathAutoCodingMessageE")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathAutoCodingMessagePart2")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathCodeA")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathCodeB")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathCodeC")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathCodeD")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathCodeE")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathCodePart2")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathEntityTitleA")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathEntityTitleB")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathEntityTitleC")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathEntityTitleD")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathEntityTitleE")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathEntityTitlePart2")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathMatchLevelA")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathMatchLevelB")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathMatchLevelC")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathMatchLevelD")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathMatchLevelE")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathMatchLevelPart2")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathTextA")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathTextB")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathTextC")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathTextD")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathTextE")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathTextPart2")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathURIA")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathURIB")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathURIC")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathURID")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathURIE")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProcessedCauseOfDeathURIPart2")
                        .HasColumnType("TEXT");

                    // ProcessedCodEdit is the second column that Up indexes. Like Modified, it is
                    // a non-nullable bool.
                    b.Property<bool>("ProcessedCodEdit")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Reject")
                        .HasColumnType("TEXT");

                    b.Property<string>("Report")
                        .HasColumnType("TEXT");

                    b.Property<string>("Sex")
                        .HasColumnType("TEXT");

                    b.Property<string>("SurgeryDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("SurgeryReason")
                        .HasColumnType("TEXT");

                    b.Property<string>("SurgeryWasPerformed")
                        .HasColumnType("TEXT");

                    b.Property<bool>("TextMatchHasIssues")
                        .HasColumnType("INTEGER");

                    // Timestamp is also stored as TEXT, so ordering by it follows string
                    // comparison, not time order, unless every value is written in a fixed-width
                    // sortable form.
                    b.Property<string>("Timestamp")
                        .HasColumnType("TEXT");

                    b.Property<string>("UnderlyingCauseOfDeath")
                        .HasColumnType("TEXT");

                    b.Property<string>("UnderlyingCauseOfDeathComputed")
                        .HasColumnType("TEXT");

                    b.Property<string>("UnderlyingCauseOfDeathComputedURI")
                        .HasColumnType("TEXT");

                    b.Property<string>("UnderlyingCauseOfDeathURI")
                        .HasColumnType("TEXT");

                    b.Property<string>("Validate")
                        .HasColumnType("TEXT");

                    b.Property<string>("Warnings")
                        .HasColumnType("TEXT");

                    // HasKey names Internal_Id, not Id, as the primary key. Key lookups such as
                    // Find, and any relationship that targets this entity, use Internal_Id.
                    b.HasKey("Internal_Id");

                    // Each HasIndex declares a single-column, non-unique index. Keeping an entry
                    // here is what stops the next generated migration from creating or dropping
                    // that index. Removing one from the snapshot by hand would produce a redundant
                    // CreateIndex later.
                    b.HasIndex("CauseOfDeathCodeA");

                    b.HasIndex("CauseOfDeathCodeB");

                    b.HasIndex("CauseOfDeathCodeC");

                    b.HasIndex("CauseOfDeathCodeD");

                    b.HasIndex("CauseOfDeathCodePart2");

                    b.HasIndex("CauseOfDeathTextA");

                    b.HasIndex("CauseOfDeathTextB");

                    b.HasIndex("CauseOfDeathTextC");

                    b.HasIndex("CauseOfDeathTextD");

                    b.HasIndex("CauseOfDeathTextPart2");

                    b.HasIndex("CertificateKey");

                    b.HasIndex("Edited");

                    b.HasIndex("Errors");

                    b.HasIndex("EstimatedAge");

                    b.HasIndex("Id");

                    // This entry, together with the ProcessedCodEdit one below, corresponds to the
                    // two indexes that Up creates. Both must stay in this snapshot for the model
                    // and database to stay in step.
                    b.HasIndex("Modified");

                    b.HasIndex("Processed");

                    b.HasIndex("ProcessedCauseOfDeathCodeA");

                    b.HasIndex("ProcessedCauseOfDeathCodeB");

                    b.HasIndex("ProcessedCauseOfDeathCodeC");

                    b.HasIndex("ProcessedCauseOfDeathCodeD");

                    b.HasIndex("ProcessedCauseOfDeathCodePart2");

                    b.HasIndex("ProcessedCauseOfDeathEntityTitleA");

                    b.HasIndex("ProcessedCauseOfDeathEntityTitleB");

                    b.HasIndex("ProcessedCauseOfDeathEntityTitleC");

                    b.HasIndex("ProcessedCauseOfDeathEntityTitleD");

                    b.HasIndex("ProcessedCauseOfDeathEntityTitlePart2");

                    b.HasIndex("ProcessedCauseOfDeathMatchLevelA");

                    b.HasIndex("ProcessedCauseOfDeathMatchLevelB");

                    b.HasIndex("ProcessedCauseOfDeathMatchLevelC");

                    b.HasIndex("ProcessedCauseOfDeathMatchLevelD");

                    b.HasIndex("ProcessedCauseOfDeathMatchLevelPart2");

                    b.HasIndex("ProcessedCauseOfDeathTextA");

                    b.HasIndex("ProcessedCauseOfDeathTextB");

                    b.HasIndex("ProcessedCauseOfDeathTextC");

                    b.HasIndex("ProcessedCauseOfDeathTextD");

                    // Matches IX_DeathCertificates_ProcessedCodEdit from Up and Down. The default
                    // name derived from this entry equals the literal name used there.
                    b.HasIndex("ProcessedCodEdit");

                    b.HasIndex("Reject");

                    b.HasIndex("Report");

                    b.HasIndex("Sex");

                    b.HasIndex("TextMatchHasIssues");

                    b.HasIndex("Warnings");

                    // ToTable fixes the table name that Up and Down target. The entity name and
                    // table name differ, so renaming the class alone does not rename the table.
                    b.ToTable("DeathCertificates");
                });

            // The summary entity is stored in its own table. This model defines no relationship
            // between it and the certificate table.
            modelBuilder.Entity("DorisLocalDb.DorisDbSummaryInfo", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Unlike the certificate strings, these four string properties are marked
                    // IsRequired, so their columns are NOT NULL. Saving a row with any of them
                    // null fails at the database.
                    b.Property<string>("ICDVersionUsedInProcessing")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ICDVersionUsedUsedInPreprocessing")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("LanguageUsedInPreprocessing")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("LanguageUsedInProcessing")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // NoOfTextToCodePerformed and the three WithGoodMatch, WithNoMatch and
                    // WithOtherMatch counters are independent non-nullable int columns. Nothing in
                    // the model requires the three to add up to the total, so any such rule has to
                    // be kept by the code that writes them.
                    b.Property<int>("NoOfTextToCodePerformed")
                        .HasColumnType("INTEGER");

                    b.Property<int>("NoOfTextToCodePerformedWithGoodMatch")
                        .HasColumnType("INTEGER");

                    b.Property<int>("NoOfTextToCodePerformedWithNoMatch")
                        .HasColumnType("INTEGER");

                    b.Property<int>("NoOfTextToCodePerformedWithOtherMatch")
                        .HasColumnType("INTEGER");

                    // PreprocessingPerformed is a non-nullable bool stored as INTEGER, and it
                    // holds false for a new entity unless it is set.
                    b.Property<bool>("PreprocessingPerformed")
                        .HasColumnType("INTEGER");

                    // Here Id is the generated primary key, unlike in the certificate entity,
                    // where Id is an ordinary indexed column.
                    b.HasKey("Id");

                    // DorisDbSummaryInfo maps to the table DbSummaryInfos, so raw SQL must use the
                    // table name rather than the entity name.
                    b.ToTable("DbSummaryInfos");
                });
#pragma warning restore 612, 618
        }
    }
}
