using System.IO;
using Xunit;

public class JournalTests
{
	[Fact]
	public void WriteThenReadGivesTheSameEntries()
	{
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
