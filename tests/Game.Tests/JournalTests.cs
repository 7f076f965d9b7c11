/*
 * Tests the player journal: its binary round trip, cloning and unread check, and how
 * AddJournalEntry records tips. Depending on the OptionsJournalPopup preference, its flags and a
 * close event, a tip goes through the tooltip line or the popup tip window. It also reads a
 * version 2 tip record written byte by byte.
 */
using System.IO;
using Xunit;

public class JournalTests
{
	[Fact]
	public void WriteThenReadGivesTheSameEntries()
	{
		// Entries of both types go in, and their type, ID, IsRead and TimeStamp must come back in
		// order. This means Read must tell a JournalEntryTip from a plain JournalEntry in the
		// stream.
		PlayerJournal journal = new PlayerJournal();
		journal.List.Add(new JournalEntryTip { ID = "bedrollTip", IsRead = true, TimeStamp = 1234 });
		journal.List.Add(new JournalEntry { ID = "plain", TimeStamp = 7 });
		MemoryStream stream = new MemoryStream();
		journal.Write(new BinaryWriter(stream));
		stream.Position = 0;

		PlayerJournal read = new PlayerJournal();
		read.Read(new BinaryReader(stream));

		Assert.Equal(2, read.List.Count);
		Assert.IsType<JournalEntryTip>(read.List[0]);
		Assert.Equal("bedrollTip", read.List[0].ID);
		Assert.True(read.List[0].IsRead);
		Assert.Equal(1234UL, read.List[0].TimeStamp);
		Assert.Equal("plain", read.List[1].ID);
		Assert.Equal(7UL, read.List[1].TimeStamp);
	}
}

public class JournalTipTests
{
	private static UILabel tooltipLine(Scene _scene)
	{
		return _scene.PlayerUI.GetComponent<NGUIWindowManager>().GetWindow(EnumNGUIWindow.TooltipLine).GetComponent<UILabel>();
	}

	[Fact]
	public void TooltipTipIsRecordedWhenItsLineShows()
	{
		TestScene.Reset();
		GamePrefs.Set(EnumGamePrefs.OptionsJournalPopup, true);
		Scene scene = Scene.CreateClient();
		PlayerJournal journal = new PlayerJournal();
		scene.World.worldTime = 100;
		// Adding the same tip twice leaves the list empty at first. One entry is expected once its
		// tooltip line shows about 5 s later, and the duplicate adds no second entry.
		journal.AddJournalEntry("bedrollTip");
		journal.AddJournalEntry("bedrollTip");
		Assert.Empty(journal.List);

		// The timestamp is expected to be the world time when the line shows (2500), not the time
		// the tip was added (100).
		scene.World.worldTime = 2500;
		TestScene.RunFor(5.1f);

		Assert.Equal("NEW JOURNAL ENTRY: BEDROLL", tooltipLine(scene).text);
		Assert.Single(journal.List);
		Assert.Equal("bedrollTip", journal.List[0].ID);
		Assert.Equal("Bedroll", journal.List[0].Title);
		Assert.Equal(2500UL, journal.List[0].TimeStamp);
		// The pen icon notification is expected exactly once.
		Assert.Equal(new[] { "ui_game_symbol_pen" }, scene.PlayerUI.xui.CollectedItemList.IconNotifications);
		TestScene.RunFor(5f);
		Assert.Single(journal.List);
	}

	[Fact]
	public void PopupTipIsShownInTheTipWindowAndRecordedAtOnce()
	{
		TestScene.Reset();
		GamePrefs.Set(EnumGamePrefs.OptionsJournalPopup, true);
		Scene scene = Scene.CreateClient();
		PlayerJournal journal = new PlayerJournal();
		bool closed = false;
		ToolTipEvent closeEvent = new ToolTipEvent();
		closeEvent.EventHandler += _o => closed = true;

		// With the popup preference on and both flags true, the tip window opens and the entry is
		// recorded at once. Closing the window fires the close event and leaves the window closed.
		journal.AddJournalEntry("waterTip", closeEvent, true, true);

		Assert.True(scene.PlayerUI.windowManager.IsWindowOpen(XUiC_TipWindow.ID));
		Assert.Equal("Water", XUiC_TipWindow.Current.TipTitle);
		Assert.True(journal.HasEntry(JournalEntry.JournalEntryTypes.Tip, "waterTip"));
		XUiC_TipWindow.Current.Close();
		Assert.True(closed);
		Assert.False(scene.PlayerUI.windowManager.IsWindowOpen(XUiC_TipWindow.ID));
	}

	[Fact]
	public void TipShownAgainWithoutShowOnceAddsNoSecondEntry()
	{
		TestScene.Reset();
		Scene scene = Scene.CreateClient();
		PlayerJournal journal = new PlayerJournal();
		// With the third argument true, a tip already shown does not open the window again;
		// clearing Current first makes that visible. With the argument false, the window opens
		// again, but the journal still holds one entry.
		journal.AddJournalEntry("waterTip", null, true, true);
		XUiC_TipWindow.Current = null;
		journal.AddJournalEntry("waterTip", null, true, true);
		Assert.Null(XUiC_TipWindow.Current);

		journal.AddJournalEntry("waterTip", null, false, true);
		Assert.NotNull(XUiC_TipWindow.Current);
		Assert.Single(journal.List);
	}

	[Fact]
	public void CloseEventFiresAtOnceOnTheTooltipPath()
	{
		TestScene.Reset();
		// With the popup preference off, the close event fires at once, no tip window opens and
		// the list stays empty. The preference is set back to on at the end.
		GamePrefs.Set(EnumGamePrefs.OptionsJournalPopup, false);
		Scene scene = Scene.CreateClient();
		PlayerJournal journal = new PlayerJournal();
		object fired = null;
		ToolTipEvent closeEvent = new ToolTipEvent { Parameter = "closing" };
		closeEvent.EventHandler += _o => fired = _o;

		journal.AddJournalEntry("harvestTip", closeEvent, true, true);

		Assert.Equal("closing", fired);
		Assert.False(scene.PlayerUI.windowManager.IsWindowOpen(XUiC_TipWindow.ID));
		Assert.Empty(journal.List);
		GamePrefs.Set(EnumGamePrefs.OptionsJournalPopup, true);
	}

	[Fact]
	public void VersionTwoTipDataReadsAsTheTipName()
	{
		MemoryStream stream = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(stream);
		// A version 2 record is the version byte, the tip as a JournalTipEntry byte, the read flag
		// and a ulong timestamp. Read turns the byte back into the enum's name, so the ID is
		// "forgeTip".
		writer.Write((byte)2);
		writer.Write((byte)PlayerJournal.JournalTipEntry.forgeTip);
		writer.Write(false);
		writer.Write(55UL);
		stream.Position = 0;

		JournalEntryTip tip = new JournalEntryTip();
		tip.Read(new BinaryReader(stream));

		Assert.Equal("forgeTip", tip.ID);
		Assert.Equal(55UL, tip.TimeStamp);
	}

	[Fact]
	public void CloneGivesIndependentEntries()
	{
		PlayerJournal journal = new PlayerJournal();
		journal.List.Add(new JournalEntryTip { ID = "miningTip" });
		// Changing the clone's entry must leave the original's entry untouched and keep its type,
		// so Clone must copy each entry, not share the list's references.
		PlayerJournal clone = journal.Clone();
		clone.List[0].IsRead = true;
		clone.List[0].ID = "other";
		Assert.IsType<JournalEntryTip>(clone.List[0]);
		Assert.False(journal.List[0].IsRead);
		Assert.Equal("miningTip", journal.List[0].ID);
	}

	[Fact]
	public void UnreadTipsCountEntriesOfEveryType()
	{
		PlayerJournal journal = new PlayerJournal();
		// HasUnreadTips looks at entries of any type. A read tip gives false, and adding an unread
		// plain JournalEntry makes it true.
		journal.List.Add(new JournalEntryTip { ID = "a", IsRead = true });
		Assert.False(journal.HasUnreadTips());
		journal.List.Add(new JournalEntry { ID = "b" });
		Assert.True(journal.HasUnreadTips());
	}
}
