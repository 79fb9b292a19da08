// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (the Xbox guide, sign-in and marketplace),
// which MonoGame does not have. Only the members the program calls. The app stays unpaid: trial mode
// is on, nobody is signed in and the marketplace sells nothing; only a test's own call changes that.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
	public class GamerServicesComponent : GameComponent
	{
		public GamerServicesComponent(Game game) : base(game) { }
	}

	public static class Guide
	{
		public static bool IsTrialMode { get; internal set; } = true;
		public static bool IsVisible { get { return false; } }
		public static bool IsScreenSaverEnabled { get; set; }

		// There is no selector dialog here: the callback runs at once with the one device.
		public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
		{
			IAsyncResult result = Task.FromResult(new StorageDevice());
			callback(result);
			return result;
		}

		public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
		{
			return ((Task<StorageDevice>)result).Result;
		}

		public static void ShowMarketplace(PlayerIndex player)
		{
			MarketplaceRequests++;
		}

		internal static int MarketplaceRequests;
	}

	public class GamerPrivileges
	{
		public bool AllowPurchaseContent { get; internal set; }
	}

	public class SignedInGamer
	{
		internal SignedInGamer() { }
		public PlayerIndex PlayerIndex { get; internal set; }
		public GamerPrivileges Privileges { get; } = new GamerPrivileges();
	}

	public class SignedInGamerCollection : IEnumerable<SignedInGamer>
	{
		List<SignedInGamer> gamers = new List<SignedInGamer>();
		internal void Add(SignedInGamer gamer) { gamers.Add(gamer); }
		internal void Clear() { gamers.Clear(); }
		public IEnumerator<SignedInGamer> GetEnumerator() { return gamers.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public static class Gamer
	{
		public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
	}
}
