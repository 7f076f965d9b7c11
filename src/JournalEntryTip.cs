using System.IO;

/// <summary>
/// JournalEntry derived wrapper for PlayerJournal.JournalTipEntry
/// Used by the profile to display tips read and unread
/// </summary>
public class JournalEntryTip : JournalEntry
{

    /// <summary>
    /// Override to the entry type to include. 
    /// </summary>
    public override JournalEntryTypes EntryType => JournalEntryTypes.Tip;

    private string title;
    private string description;

    /// <summary>
    /// Returns the localized title of the journal entry
    /// </summary>
    public override string Title
    {
        get
        {
            // The title is looked up once and cached. An empty result is looked up again on the
            // next access, and a later change to ID does not refresh it.
            if (string.IsNullOrEmpty(title))
            {
                title = Localization.Get(string.Format("{0}_title", ID), Localization.QuestPrefix);
            }
            return title;
        }
    }

    /// <summary>
    /// Returns the localized description of the journal entry
    /// </summary>
    public override string Description
    {
        get
        {
            if (string.IsNullOrEmpty(description))
            {
                description = Localization.Get(ID, Localization.QuestPrefix);
            }
            return description;
        }
    }

    public override void Read(BinaryReader _br)
    {
        CurrentFileVersion = _br.ReadByte();
        if (CurrentFileVersion != 2)//version 2 saved tips with 1 byte, incorrectly... we need to backwards support it!
        {
            ID = _br.ReadString();
        }
        else
        {
            // The byte is cast to JournalTipEntry, so it is the member's position in that enum.
            // Version 2 data depends on the order of those members.
            byte tipID = _br.ReadByte();
            ID = EnumUtils.ToStringCached((PlayerJournal.JournalTipEntry)tipID);
        }
        read = _br.ReadBoolean();
        timestamp = _br.ReadUInt64();
    }

    /// <summary>
    /// Writes the journal out
    /// </summary>
    /// <param name="_bw"></param>
    public override void Write(BinaryWriter _bw)
    {
        //write the type of entry
        _bw.Write((byte)EntryType);

        _bw.Write(FileVersion);
        _bw.Write(ID);
        _bw.Write(read);
        _bw.Write(timestamp);
    }
}
