using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Scripting;

/// <summary>
/// PlayerJournal: Keeps track of the events that the player has gone through in the game.
/// Most things the player does won't be added to the journal, but important events like 
/// deaths, tips mentioned, or things you want as a player to have a record of.
/// Journal Entries also track the time they were entered.
/// </summary>
public class PlayerJournal
{
    /// <summary>
    /// Tips that the player can have read in their journal
    /// </summary>
    [Preserve]
	public enum JournalTipEntry
	{
		/// <summary>
		/// Version 2 tip entries store a member's position as one byte. Moving members, or
		/// inserting new ones above existing ones, changes what old saves load as.
		/// </summary>
		bedrollTip,
		harvestTip,
		waterTip,
		airDropTip,
		cementMixerTip,
		workbenchTip,
		campfireTip,
		forgeTip,
		chemistryStationTip,
		tutorialTipQuest01,
		tutorialTipQuest02,
		skillPointTip,
		farmingTip,
		firstAidTip,
		augmentGunsTip,
		gunAssemblyTip,
		alternateAmmoTip,
		hotWeatherTip,
		coldWeatherTip,
		traderTip,
		treasureMapTip,
		vendingMachineTip,
		miningTip,
		meleeToolWireToolTip,
		generatorBankTip,
		solarBankTip,
		batteryBankTip,
        paintingTip,
		cameraTip,
		triggerDelayDurationTip,
		landClaimTip,
        passthroughTriggeringTip,

        quest_WhiteRiverCitizen1_description,   // Do a quest for the White River Citizen (mayor)
		onFireTip,

        //new journal entries
        tableSawTip,
		questTip,
        powerAttackTip,
        survivalTip,
        lockPickingTip,
        shapeMenuTip
    }

    /// <summary>
    /// Latest file format version
    /// </summary>
    private const int cCurrentSaveVersion = 1;

    /// <summary>
    /// List of all journal entries that a player has
    /// </summary>
    public List<JournalEntry> List = new List<JournalEntry>();

    public PlayerJournal()
    {}

	/// <summary>
	/// Loading replaces the current entries. The leading version byte is read and not used. Each
	/// entry's type byte is read here, and then the entry reads the rest.
	/// </summary>
	public void Read(BinaryReader _br)
	{
		//Clear any data that we starte out with
		this.List.Clear();

		//The data version
		_br.ReadByte();

		//now read the actual amount of items
		int count = _br.ReadInt16();

		//Iterate through the journal entries and deserialize them, adding to the list.
		for (int i = 0; i < count; i++)
		{
            //read the entry typre to know what class we need to create
            JournalEntry.JournalEntryTypes type = (JournalEntry.JournalEntryTypes)_br.ReadByte();
            //now create the derived type, and tell it to read itself off the stream
            var entry = JournalEntry.CreateNewEntry(type);
            entry.Read(_br);
            //append it to the list
            this.List.Add(entry);
		}
	}

	/// <summary>
	/// The layout is a version byte, a 16-bit entry count, then each entry with its own type byte
	/// first.
	/// </summary>
	public void Write(BinaryWriter _bw)
	{
		//Write out the current data version
		_bw.Write((byte)cCurrentSaveVersion);

		//Get the amount of items we will outputting
		int count = this.List.Count;

		//write out the amount of entries we're writing
		_bw.Write((UInt16)(count));

		//Iterate through the list of entries and serialize them.
		for (int i = 0; i < count; i++)
        {
            //it knows how to write itself out
			this.List[i].Write(_bw);
        }
	}

    //----- Other Internal functions

    public PlayerJournal Clone()
    {
		// Each entry is cloned, so changes to the copy do not reach this journal's entries.
		PlayerJournal clone = new PlayerJournal();

        for (int i = 0; i < this.List.Count; i++)
        {
            clone.List.Add(this.List[i].Clone());
        }

        return clone;
    }

    /// <summary>
    /// Given a type and ID, determine if the journal has the entry or not.
    /// </summary>
    /// <param name="entryType"></param>
    /// <param name="ID"></param>
    /// <returns></returns>
    public bool HasEntry(JournalEntry.JournalEntryTypes entryType, string ID)
    {
        for (int i = 0; i < List.Count; i++)
        {
            if (List[i].EntryType == entryType && List[i].ID == ID)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Add a journal entry of a given type and ID
    /// </summary>
    /// <param name="entryType"></param>
    /// <param name="ID"></param>
    public void AddEntry(JournalEntry.JournalEntryTypes entryType, string ID)
    {
        // Duplicates of the same type and ID are ignored, so the first timestamp is kept. This
        // needs a loaded world for worldTime.
        if (!HasEntry(entryType, ID))
        {
            JournalEntry newEntry = JournalEntry.CreateNewEntry(entryType);
            newEntry.ID = ID;
            newEntry.TimeStamp = GameManager.Instance.World.worldTime;
            List.Add(newEntry);
        }            
    }

    /// <summary>
    /// Adds a tip to the journal.  If showWindow is set to true, the game will
    /// attempt to display the tip in a window (like when the game notifies you 
    /// of the bedroll) and possibly pause the game.  If not, the tip will be 
    /// a tooltip notification, dismissable but won't get in the way of traversing
    /// or otherwise doing things with the game in progress.
    /// </summary>
    /// <param name="tip">The tip from PlayerJournal.JournalTipEntry</param>
    /// <param name="closeEvent">An optional close event, or null if none.</param>
    /// <param name="showOnce">Whether we should dismiss given this is only essentially unique to a single player.</param>
    /// <param name="showWindow">Show as a window or a notification event?</param>
    public void AddJournalEntry(string tip, ToolTipEvent closeEvent = null, bool showOnce = true, bool showWindow = false)
	{
        // With showOnce false, a recorded tip is shown again, but AddEntry still will not add a
        // second copy.
        if (showOnce && HasEntry(JournalEntry.JournalEntryTypes.Tip, tip))
            return;
        var title = Localization.Get(string.Format("{0}_title", tip), Localization.QuestPrefix);

        // The popup also needs the journal popup option. Otherwise the tip falls back to a
        // notification.
        if (showWindow && GamePrefs.GetBool(EnumGamePrefs.OptionsJournalPopup))
        {
            XUiC_TipWindow.ShowTip(tip, XUiM_Player.GetPlayer() as EntityPlayerLocal, closeEvent);
            // The popup records the tip at once. The notification path records it only when the
            // tooltip event reaches _addTipHandler, so until then another call can show it again.
            AddEntry(JournalEntry.JournalEntryTypes.Tip, tip);
        }
        else
        {
			//if we have an existing event, fire it now
			if (closeEvent != null)
			{
				// The tooltip carries its own event, so the caller's close event is fired now
				// instead of after the notification.
				closeEvent.HandleEvent();
				closeEvent = null;
			}
				
            ToolTipEvent evt = new ToolTipEvent();
            evt.EventHandler += new ToolTipEventHandler(_addTipHandler);
            evt.Parameter = tip;

            GameManager.ShowTooltipWithEvent(
                XUiM_Player.GetPlayer() as EntityPlayerLocal,
                string.Format("{0}: {1}", Localization.Get("ttNewJournalEntry"), title),
                "",
                evt);
        }
	}

    //callback event from tooltip that adds an icon to the blackboard, and the player journal.
    private void _addTipHandler(object obj)
    {
        // obj is the tip string set as the tooltip event's Parameter.
        LocalPlayerUI.GetUIForPrimaryPlayer().xui.CollectedItemList.AddIconNotification("ui_game_symbol_pen");
        AddEntry(JournalEntry.JournalEntryTypes.Tip, (string)obj);
    }

	public bool HasUnreadTips()
	{
		// This counts entries of every type, not only tips.
		for(int i = 0; i < List.Count; i ++)
		{
			if(!List[i].IsRead)
				return true;
		}
		return false;
	}
}
