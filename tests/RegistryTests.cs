using System;
using System.Collections;
using Microsoft.Win32;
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
			using(new StoredSettings())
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
		}
	}

	/// <summary>
	/// The tests share the program's settings branch: this empties it for a test and puts back
	/// the values stored before.
	/// </summary>
	class StoredSettings : IDisposable
	{
		readonly Registry settings = new Registry();
		readonly Hashtable values = new Hashtable();

		public StoredSettings()
		{
			RegistryKey key = settings.registryKey.OpenSubKey(settings.subKey);
			if(key != null)
				foreach(string name in key.GetValueNames())
					values[name] = key.GetValue(name);
			settings.DeleteSubKeyTree();
		}

		public void Dispose()
		{
			settings.DeleteSubKeyTree();
			foreach(DictionaryEntry value in values)
				settings.Write((string)value.Key, value.Value);
		}
	}
}
