using System;
using System.IO;

/// <summary>
/// JournalEntry: The base class for all Journal entries.  
/// Derive to add new jounral entries.
/// Each journal entry has a title and and description the entry inherits to be displayed 
/// both on the player's profile (Title and description), and in-game to notify
/// the player achieved something.
/// </summary>
public class JournalEntry
{
    /// <summary>
    /// Enum of all journal deriving classes.
    /// used when reading and writing journal log for network save/load
    /// </summary>
    public enum JournalEntryTypes
    {
        Invalid = 0,
        Tip,
        Death,
        Level,
        Friend,
    }

    /// <summary>
    /// Latest file format version
    /// </summary>
    public static byte FileVersion = 3;

    /// <summary>
    /// The version of the last file loaded
    /// </summary>
    public byte CurrentFileVersion { get; set; }

    /// <summary>
    /// Override to the entry type to include. 
    /// </summary>
    public virtual JournalEntryTypes EntryType => JournalEntryTypes.Invalid;

    /// <summary>
    /// The Localized ID of the entry used to generate the entry's unique name
    /// </summary>
    public string ID
    {
        get { return id; }
        set { id = value; }
    }

    protected string id;

    /// <summary>
    /// Returns the localized title of the journal entry
    /// </summary>
    public virtual string Title => "Title";

    /// <summary>
    /// Returns the localized description of the journal entry
    /// </summary>
    public virtual string Description => "Description";

    /// <summary>
    /// Flag to indicate whether the player has read the entry
    /// </summary>
    public bool IsRead
    {
        get { return read; }
        set { read = value; }
    }

    protected bool read;

    /// <summary>
    /// The in game time (TimeStamp) in which the journal entry was created.
    /// </summary>
    public ulong TimeStamp
    {
        get { return timestamp; }
        set { timestamp = value; }
    }

    protected ulong timestamp;

    /// <summary>
    /// Create a new entry based on a <see cref="JournalEntryTypes"/>
    /// </summary>
    /// <param name="entryType"></param>
    /// <returns></returns>
    public static JournalEntry CreateNewEntry(JournalEntryTypes entryType)
    {
        // Only Tip has its own class. Death, Level, Friend and unknown values get a base entry,
        // whose EntryType is Invalid.
        switch (entryType)
        {
            case JournalEntryTypes.Tip:
                return new JournalEntryTip();
            default:
                return new JournalEntry();
        }
    }

    public virtual JournalEntry Clone()
    {
        // Creating through the type keeps the derived class. Only id, read and timestamp are
        // copied, and a tip's cached title and description are rebuilt on first access.
        var entry = CreateNewEntry(EntryType);

        entry.id = ID;
        entry.read = read;
        entry.timestamp = timestamp;

        return entry;
    }

    //----- Network Save/Load 

    /// <summary>
    /// Reads the journal entry in
    /// </summary>
    /// <param name="_br"></param>
    public virtual void Read(BinaryReader _br)
    {
        // PlayerJournal.Read consumes the type byte in front of the entry before calling this, so
        // reading starts at the version byte.
        CurrentFileVersion = _br.ReadByte();
        ID = _br.ReadString();
        read = _br.ReadBoolean();
        timestamp = _br.ReadUInt64();
    }

    /// <summary>
    /// Writes the journal out
    /// </summary>
    /// <param name="_bw"></param>
    public virtual void Write(BinaryWriter _bw)
    {
        //write the type of entry
        _bw.Write((byte)EntryType);

        // Field order must match Read: type, version, ID, read flag, timestamp.
        _bw.Write(FileVersion);
        _bw.Write(ID);
        _bw.Write(read);
        _bw.Write(timestamp);
    }
}
