using Xunit;

// The form tests and this one share the same settings branch, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GplWorkshop.Tests
{
	public class RegistryTests
	{
		[Fact]
		public void StoresReadsAndDeletesValuesByNameInAnyCase()
		{
			Registry settings = new Registry();
			settings.DeleteSubKeyTree();
			try
			{
				Assert.Null(settings.Read("LastTrack"));

				Assert.True(settings.Write("LastTrack", "monza"));
				Assert.True(settings.Write("RandomTrack", "True"));
				Assert.Equal("monza", settings.Read("LASTTRACK"));
				Assert.Equal(2, settings.ValueCount());
				Assert.Equal(0, settings.SubKeyCount());

				Assert.True(settings.DeleteKey("RandomTrack"));
				Assert.Null(settings.Read("RandomTrack"));
				Assert.Equal(1, settings.ValueCount());

				Assert.True(settings.DeleteSubKeyTree());
				Assert.Null(settings.Read("LastTrack"));
				Assert.Equal(0, settings.ValueCount());
				Assert.True(settings.DeleteSubKeyTree());
			}
			finally
			{
				settings.DeleteSubKeyTree();
			}
		}
	}
}
