/*
 * Defines the Entity Framework Core context that keeps death certificate rows and summary rows in
 * one SQLite file. The constructors set only the file's folder and name, and EF Core reads them
 * when it calls OnConfiguring. OnConfiguring runs whichever constructor is used, so a context
 * built from passed-in options still points at that file. OnModelCreating stores the extra-fields
 * dictionary as JSON text and adds a separate index on each column used for filtering.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Collections.Generic;
using System.Text.Json;

namespace DorisLocalDb;

public class DeathCertificateContext : DbContext
{
    public DbSet<DeathCertificateEntity> DeathCertificates { get; set; }
    public DbSet<DorisDbSummaryInfo> DbSummaryInfos { get; set; }

    /// <summary>
    /// Both values must be non-null by the time the context first builds its options, because
    /// Path.Combine throws on a null part, and the second and third parameter lists accept a null
    /// folder.
    /// </summary>
    public string? DorisDbFilesFolder { get; set; }
    public string? DbFileName { get; set; }

    /// <summary>
    /// The options given here do not choose the file: OnConfiguring still runs afterwards and sets
    /// the SQLite file from dbFilesFolder and fileName.
    /// </summary>
    public DeathCertificateContext(DbContextOptions<DeathCertificateContext> options, string? dbFilesFolder, string fileName) : base(options)
    {
        DbFileName = fileName;
        DorisDbFilesFolder = dbFilesFolder;
    }

    public DeathCertificateContext(string? dbFilesFolder, string fileName)
    {
        DbFileName = fileName;
        DorisDbFilesFolder = dbFilesFolder;
    }

    /// <summary>
    /// With no arguments the context targets DorisScaffold.db in the current user's temp folder, so
    /// it can be built with no settings at all.
    /// </summary>
    public DeathCertificateContext()
    {
        DbFileName = "DorisScaffold.db";
        DorisDbFilesFolder = System.IO.Path.GetTempPath()!;
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // ExtraFields is kept as one JSON text column; the comparer snapshots the dictionary by its
        // JSON, so a change inside the dictionary is saved too.
        modelBuilder.Entity<DeathCertificateEntity>()
                    .Property(p => p.ExtraFields)
                    .HasConversion(
                        v => JsonSerializer.Serialize(v, new JsonSerializerOptions()),
                        v => JsonSerializer.Deserialize<Dictionary<string, string>?>(v, new JsonSerializerOptions()),
                        new ValueComparer<Dictionary<string, string>?>(
                            (a, b) => JsonSerializer.Serialize(a, new JsonSerializerOptions()) == JsonSerializer.Serialize(b, new JsonSerializerOptions()),
                            v => JsonSerializer.Serialize(v, new JsonSerializerOptions()).GetHashCode(),
                            v => JsonSerializer.Deserialize<Dictionary<string, string>?>(JsonSerializer.Serialize(v, new JsonSerializerOptions()), new JsonSerializerOptions())));

        // Each call makes its own non-unique single-column index. A filter on one of these columns
        // can use its index, but every insert or update of a certificate has to maintain all of
        // them.
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.Id);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.Processed);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCodEdit);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.Edited);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.Modified);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.EstimatedAge);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.Sex);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.TextMatchHasIssues);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.CauseOfDeathCodeA);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.CauseOfDeathCodeB);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.CauseOfDeathCodeC);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.CauseOfDeathCodeD);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.CauseOfDeathCodePart2);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.CertificateKey);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.CauseOfDeathTextA);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.CauseOfDeathTextB);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.CauseOfDeathTextC);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.CauseOfDeathTextD);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.CauseOfDeathTextPart2);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathCodeA);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathCodeB);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathCodeC);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathCodeD);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathCodePart2);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathTextA);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathTextB);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathTextC);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathTextD);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathEntityTitleA);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathEntityTitleB);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathEntityTitleC);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathEntityTitleD);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathEntityTitlePart2);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathMatchLevelA);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathMatchLevelB);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathMatchLevelC);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathMatchLevelD);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.ProcessedCauseOfDeathMatchLevelPart2);
        // Errors, Warnings, Reject and Report are indexed the same way as the code and text
        // columns above, one index each.
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.Errors);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.Warnings);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.Reject);
        modelBuilder.Entity<DeathCertificateEntity>().HasIndex(c => c.Report);
    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // Example: folder "dbs" and name "run.db" give "dbs/run.db" on Linux or "dbs\run.db" on
        // Windows, which then goes into the connection string.
        string dbFilePath = System.IO.Path.Combine(DorisDbFilesFolder!, DbFileName!);
        // Pooling=false means that closing a connection also closes the file, so no idle pooled
        // connection keeps the database file open after the context is disposed.
        optionsBuilder.UseSqlite($"Filename={dbFilePath};Pooling=false");
    }
}
