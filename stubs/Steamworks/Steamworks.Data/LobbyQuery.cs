// Stand-in for the Steam platform's LobbyQuery: each call returns a new query, so a chain can branch.
using System.Threading.Tasks;

namespace Steamworks.Data
{
	public struct LobbyQuery
	{
		int maxResults;
		int slotsAvailable;
		(bool notEqual, string key, string value)[] filters;

		public LobbyQuery WithMaxResults(int max)
		{
			LobbyQuery query = this;
			query.maxResults = max;
			return query;
		}

		public LobbyQuery WithSlotsAvailable(int minSlots)
		{
			LobbyQuery query = this;
			query.slotsAvailable = minSlots;
			return query;
		}

		public LobbyQuery WithKeyValue(string key, string value)
		{
			return With(false, key, value);
		}

		/// <summary>
		/// Steam adds a numerical filter; this stub stores the number's text among the string
		/// filters.
		/// </summary>
		public LobbyQuery WithNotEqual(string key, int value)
		{
			return With(true, key, value.ToString());
		}

		/// <summary>
		/// Steam adds a close-distance filter; this stub returns the query unchanged.
		/// </summary>
		public LobbyQuery FilterDistanceClose()
		{
			return this;
		}

		public Task<Lobby[]> RequestAsync()
		{
			if (SteamClient.Hub == null)
				return Task.FromResult<Lobby[]>(null);
			return SteamClient.Hub.Query(maxResults, slotsAvailable, filters ?? new (bool, string, string)[0]);
		}

		LobbyQuery With(bool notEqual, string key, string value)
		{
			LobbyQuery query = this;
			int n = filters == null ? 0 : filters.Length;
			query.filters = new (bool, string, string)[n + 1];
			if (n > 0)
				System.Array.Copy(filters, query.filters, n);
			query.filters[n] = (notEqual, key, value);
			return query;
		}
	}
}
