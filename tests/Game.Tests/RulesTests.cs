/*
 * Checks game rules that the screen tests depend on, calling the game's code directly. The first
 * test saves a nested table through LocalStore and reads it back, the second tests the cash
 * shortening, and the third tests listener removal. Parallel test runs are turned off for the
 * whole assembly, so a test that sets a process-wide environment variable such as GAME_DATA_PATH
 * does not overlap with another test that reads it.
 */
using System;
using System.Collections;
using System.IO;
using Boo.Lang;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The rules the jobs rest on, through the game's own code.</summary>
public class RulesTests
{
	[Fact]
	public void LocalStoreKeepsTablesThroughJson()
	{
		// Sets the data path to a new, empty temporary directory before the store is first used,
		// so nothing from an earlier run can be read back.
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", Directory.CreateTempSubdirectory().FullName);
		LocalStore.setValue("t", new Hash { { "n", 5 }, { "big", 5000000000L }, { "s", "x" }, { "on", true },
			{ "list", new UnityScript.Lang.Array(1, "two") }, { "inner", new Hash { { "f", 1.5 } } } });
		Hashtable read = LocalStore.getValue("t");
		Assert.Equal(5, read["n"]);
		// Five billion is above the int range, so this only passes if the value comes back as a
		// boxed long, not as an int or a double.
		Assert.Equal(5000000000L, read["big"]);
		Assert.Equal(true, read["on"]);
		Assert.Equal("two", ((UnityScript.Lang.Array) read["list"])[1]);
		// The nested Hash comes back as a plain Hashtable.
		Assert.Equal(typeof(Hashtable), read["inner"].GetType());
		// getStr follows the dotted path into the inner table and turns 1.5 into the text "1.5".
		Assert.Equal("1.5", Util.getStr(read, "inner.f", ""));
		// Storing null removes the key, so the read that follows gives null.
		LocalStore.setValue("t", null);
		Assert.Null(LocalStore.getValue("t"));
	}

	[Fact]
	public void CashIsShortenedToTheFirstDigitOfItsRemainder()
	{
		Assert.Equal("1.0M", Util.formatCashPostFix(1050000));
		Assert.Equal("2M", Util.formatCashPostFix(2000500));
		Assert.Equal("3.4B", Util.formatCashPostFix(3400000000));
	}

	[Fact]
	public void EventDispatcherRemovesAListenerByAnEqualCallable()
	{
		EventDispatcher dispatcher = new EventDispatcher();
		int calls = 0;
		// The listener reads "n" from the event's "params" table, so fireEvent is expected to pass
		// the given hash under that key.
		Action<Hashtable> listener = e => calls += (int) ((Hashtable) e["params"])["n"];
		dispatcher.addEventListener("E", new CallableAction<Hashtable>(listener));
		dispatcher.addEventListener("E", new CallableAction<Hashtable>(listener));
		dispatcher.fireEvent("E", new Hash { { "n", 2 } });
		// Trace: the second add of an equal callable is not counted, so the first fire adds 2. The
		// remove uses a new wrapper around the same delegate and still takes the listener out, so
		// the second fire adds 0, for a total of 2. If duplicates were kept, the total would be 6.
		dispatcher.removeEventListener("E", new CallableAction<Hashtable>(listener));
		dispatcher.fireEvent("E", new Hash { { "n", 2 } });
		Assert.Equal(2, calls);
	}
}
