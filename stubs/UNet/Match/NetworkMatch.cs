// Stand-in for UNet's matchmaker (NetworkMatch, MatchInfo, MatchInfoSnapshot): an in-process match list, each match with the players of the server that made it; callbacks run on the next frame.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Types {
	public enum NetworkID : ulong {
	}

	public enum NodeID : ushort {
	}
}

namespace UnityEngine.Networking.Match {
	public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

	public class MatchInfo {
		public string address;
		public int port;
		public NetworkID networkId;
		public NodeID nodeId;

		public override string ToString() {
			return "NetworkID: " + this.networkId + " Address: " + this.address + " Port: " + this.port + " NodeID: " + this.nodeId;
		}
	}

	public class MatchInfoSnapshot {
		public class MatchInfoDirectConnectSnapshot {
			public string publicAddress;
		}

		public string name;
		public int maxSize;
		public int currentSize;
		public bool isPrivate;
		public List<MatchInfoDirectConnectSnapshot> directConnectInfos;
	}

	public class NetworkMatch : MonoBehaviour {
		class Hosted {
			public MatchInfoSnapshot snapshot;
			public MatchInfo info;
			public NetworkManager server;
		}

		static readonly List<Hosted> s_Matches = new List<Hosted>();
		static ulong s_NextNetworkId = 1;

		/// <summary>
		/// Here matchPassword only marks the snapshot private, and eloScoreForMatch, requestDomain
		/// and privateClientAddress are ignored; the UNet service also uses the domain to keep
		/// matches apart.
		/// </summary>
		public Coroutine CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForMatch, int requestDomain, DataResponseDelegate<MatchInfo> callback) {
			Hosted hosted = new Hosted();
			hosted.info = new MatchInfo();
			hosted.info.address = string.IsNullOrEmpty(publicClientAddress) ? "127.0.0.1" : publicClientAddress;
			hosted.info.port = NetworkManager.singleton != null ? NetworkManager.singleton.networkPort : 7777;
			hosted.info.networkId = (NetworkID)s_NextNetworkId++;
			hosted.info.nodeId = (NodeID)1;
			MatchInfoSnapshot snapshot = new MatchInfoSnapshot();
			snapshot.name = matchName;
			snapshot.maxSize = (int)matchSize;
			snapshot.isPrivate = !string.IsNullOrEmpty(matchPassword);
			MatchInfoSnapshot.MatchInfoDirectConnectSnapshot direct = new MatchInfoSnapshot.MatchInfoDirectConnectSnapshot();
			direct.publicAddress = hosted.info.address;
			snapshot.directConnectInfos = new List<MatchInfoSnapshot.MatchInfoDirectConnectSnapshot> { direct };
			hosted.snapshot = snapshot;
			hosted.server = NetworkServer.active ? NetworkManager.singleton : null;
			if (matchAdvertise) {
				s_Matches.Add(hosted);
			}
			// The callback always reports success here; the UNet service reports false when a
			// request fails.
			return this.StartCoroutine(Later(() => callback(true, "", hosted.info)));
		}

		public Coroutine ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, bool filterOutPrivateMatchesFromResults, int eloScoreTarget, int requestDomain, DataResponseDelegate<List<MatchInfoSnapshot>> callback) {
			List<MatchInfoSnapshot> found = new List<MatchInfoSnapshot>();
			foreach (Hosted hosted in s_Matches) {
				if (!string.IsNullOrEmpty(matchNameFilter) && hosted.snapshot.name.IndexOf(matchNameFilter, StringComparison.OrdinalIgnoreCase) < 0) {
					continue;
				}
				if (filterOutPrivateMatchesFromResults && hosted.snapshot.isPrivate) {
					continue;
				}
				hosted.snapshot.currentSize = hosted.server != null && NetworkServer.active ? hosted.server.numPlayers : 0;
				found.Add(hosted.snapshot);
			}
			int skip = Math.Max(0, startPageNumber) * Math.Max(1, resultPageSize);
			List<MatchInfoSnapshot> page = found.GetRange(Math.Min(skip, found.Count), Math.Max(0, Math.Min(resultPageSize, found.Count - skip)));
			return this.StartCoroutine(Later(() => callback(true, "", page)));
		}

		static IEnumerator Later(Action action) {
			yield return null;
			action();
		}

		internal static void ResetStatics() {
			s_Matches.Clear();
			s_NextNetworkId = 1;
		}
	}
}
