using UnityEngine;

namespace MenuSystem
{
	/// <summary>
	/// A part of a menu's view: it gets the menu's game state and its open, close and refresh hooks.
	/// </summary>
	public class GameMenuWidget : MonoBehaviour
	{
		protected internal GameServerManager.GameStateApi gamestate;

		protected virtual void OnFirstOpen() { }
		protected virtual void OnOpen() { }
		protected virtual void OnClose() { }
		protected virtual void OnRefresh() { }

		internal void FirstOpened() { OnFirstOpen(); }
		internal void Opened() { OnOpen(); }
		internal void Closed() { OnClose(); }
		internal void Refreshed() { OnRefresh(); }
	}
}
