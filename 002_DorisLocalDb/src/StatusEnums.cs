namespace DorisLocalDb;

/// <summary>
/// What the provider is doing with its database: open for work, or being filled by an import.
/// </summary>
public enum OpeningStatusEnum
{
    DbOpen,
    ImportingIntoDb
}

/// <summary>
/// How far a processing pass has gone over the certificates of the open database.
/// </summary>
public enum ProcessingStatusEnum
{
    UnProcessed,
    PartiallyProcessed,
    Processing,
    Processed
}
