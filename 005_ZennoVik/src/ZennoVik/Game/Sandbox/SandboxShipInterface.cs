using System;

using Halfling;
using Halfling.Geometry;
using Halfling.Network;
using Halfling.Network.Rpc;
using Halfling.Scene.Nodes;
using ZennoVik.Ships;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;

namespace ZennoVik.Game.Sandbox {
	/// <summary>
	/// A client-side wrapper for a ship that permits modification of blueprint parts and doors.
	/// </summary>
	class SandboxShipInterface {
		readonly SandboxEditor _editor;
		readonly Ship _ship;

		[RpcInvoker("RequestAddBlueprintPartRpc")]
		RpcActionInvoker<PartRules, IntVector2D, int, bool, bool> _requestAddBlueprintPartRpc;

		[RpcInvoker("RequestRemoveBlueprintPartRpc")]
		RpcActionInvoker<IntVector2D, bool> _requestRemoveBlueprintPartRpc;

		[RpcInvoker("RequestRemoveBlueprintPartsRpc")]
		RpcActionInvoker<IntRect, bool> _requestRemoveBlueprintPartsRpc;

		[RpcInvoker("RequestAddBlueprintDoorRpc")]
		RpcActionInvoker<DoorLocation, bool> _requestAddBlueprintDoorRpc;

		[RpcInvoker("RequestRemoveBlueprintDoorRpc")]
		RpcActionInvoker<DoorLocation, bool> _requestRemoveBlueprintDoorRpc;

		[RpcInvoker("RequestSetPlayerIndexRpc")]
		RpcActionInvoker<int> _requestSetPlayerIndexRpc;

		[RpcInvoker("RequestRepairRpc")]
		RpcActionInvoker _requestRepairRpc;

		[RpcInvoker("RequestMatchPhysicalToBlueprintsRpc")]
		RpcActionInvoker _requestMatchPhysicalToBlueprintsRpc;

		[RpcInvoker("RequestMatchBlueprintsToPhysicalRpc")]
		RpcActionInvoker _requestMatchBlueprintsToPhysicalRpc;

		[RpcInvoker("RequestUndoRpc")]
		RpcActionInvoker _requestUndoRpc;

		[RpcInvoker("RequestRedoRpc")]
		RpcActionInvoker _requestRedoRpc;

		/// <summary>
		/// Gets the <see cref="IChannel"/> this object uses for RPCs.
		/// </summary>
		public IChannel RpcChannel { get; private set; }

		/// <summary>
		/// Gets whether the ship is owned by this client.
		/// </summary>
		public bool IsOwned {
			get { return _ship.IsOwned; }
		}

		public SandboxShipInterface(SandboxEditor editor, Ship ship, IChannel rpcChannel, Messenger mes) {
			if(editor == null) throw new ArgumentNullException("editor");
			if(ship == null) throw new ArgumentNullException("ship");
			if(rpcChannel == null) throw new ArgumentNullException("rpcChannel");
			_editor = editor;
			_ship = ship;
			RpcChannel = rpcChannel;

			var rpcReflector = new RpcReflector(mes, rpcChannel, _ship.GameRoot.RpcSerializer, editor.GameState.IsServer, _ship.OwnerID);
			rpcReflector.RegisterRpcsFor(this);
		}

		#region Blueprint Part Modification

		/// <summary>
		/// Gets whether a blueprint part of the given type can be added at the given location in the ship's blueprints.
		/// </summary>
		public bool CanAddBlueprintPart(PartRules part, IntVector2D loc, int rot, bool allowOverwrite) {
			if(part == null) throw new ArgumentNullException("part");
			return _ship.BlueprintParts.IsNewPartValid(part, loc, rot, allowOverwrite, false);
		}

		/// <summary>
		/// Requests that a blueprint part of the given type be added at the given location in the ship's blueprints.
		/// </summary>
		public void RequestAddBlueprintPart(PartRules part, IntVector2D loc, int rot, bool overwriteExisting, bool matchPhysical) {
			if(part == null) throw new ArgumentNullException("part");
			_requestAddBlueprintPartRpc.Invoke(part, loc, rot, overwriteExisting, matchPhysical, RpcReceivers.Owner);
		}

		[Rpc]
		void RequestAddBlueprintPartRpc(PartRules part, IntVector2D loc, int rot, bool overwriteExisting, bool matchPhysical) {
			if(!CanAddBlueprintPart(part, loc, rot, overwriteExisting)) return;

			_ship.BlueprintHistory.PushUndoSeparator();

			if(overwriteExisting) {
				// Eliminate currently overlapping parts and keep track of them
				var newPartRect = new IntRect(loc, part.GetSize(rot));
				foreach(var pos in newPartRect) {
					var oldPart = _ship.BlueprintParts[pos];
					if(oldPart != null) {
						_ship.BlueprintParts.RemoveBlueprintPart(oldPart, true, matchPhysical);
						var oldPartRect = oldPart.Rect;
						foreach(var oldPos in oldPartRect) {
							if(!newPartRect.Contains(oldPos)) _ship.BlueprintParts.CreateBlueprintPart(_ship.Rules.DefaultPart, oldPos, 0, true, matchPhysical);
						}
					}
				}
			}

			// We don't tell the physical info to repair
			_ship.BlueprintParts.CreateBlueprintPart(part, loc, rot, true, matchPhysical);

			_ship.BlueprintHistory.PushUndoSeparator();

			// Pause if this new part is not contiguous
			_editor.PauseIfNotContiguous(_ship);
		}

		/// <summary>
		/// Gets whether a blueprint part can be removed at the given location in this ship's blueprints.
		/// </summary>
		public bool CanRemoveBlueprintPart(IntVector2D loc) {
			return _ship.BlueprintParts.HasPartAt(loc);
		}

		/// <summary>
		/// Requests that a blueprint part be removed at the given location in this ship's blueprints.
		/// </summary>
		public void RequestRemoveBlueprintPart(IntVector2D loc, bool matchPhysical) {
			_requestRemoveBlueprintPartRpc.Invoke(loc, matchPhysical, RpcReceivers.Owner);
		}

		[Rpc]
		void RequestRemoveBlueprintPartRpc(IntVector2D loc, bool matchPhysical) {
			if(!CanRemoveBlueprintPart(loc)) return;

			var blueprint = _ship.BlueprintParts[loc];
			_ship.BlueprintHistory.PushUndoSeparator();
			_ship.BlueprintParts.RemoveBlueprintPart(blueprint, true, matchPhysical);
			_ship.BlueprintHistory.PushUndoSeparator();

			// Pause if this removal was not contiguous
			_editor.PauseIfNotContiguous(_ship);
		}

		/// <summary>
		/// Gets whether a rect of blueprint parts can be removed, given the provided part location.
		/// </summary>
		public bool CanRemoveBlueprintParts(IntRect rect) {
			foreach(var loc in rect) {
				// Don't even attempt to remove parts unless validity can be confirmed
				if(CanRemoveBlueprintPart(loc)) return true;
			}
			return false;
		}

		/// <summary>
		/// Requests that the blueprint parts contained within the provided part rect be removed.
		/// </summary>
		public void RequestRemoveBlueprintParts(IntRect rect, bool matchPhysical) {
			_requestRemoveBlueprintPartsRpc.Invoke(rect, matchPhysical, RpcReceivers.Owner);
		}

		[Rpc]
		void RequestRemoveBlueprintPartsRpc(IntRect rect, bool matchPhysical) {
			if(!CanRemoveBlueprintParts(rect)) return;

			_ship.BlueprintHistory.PushUndoSeparator();
			foreach(var loc in rect) {
				if(CanRemoveBlueprintPart(loc)) {
					var part = _ship.BlueprintParts[loc];
					_ship.BlueprintParts.RemoveBlueprintPart(part, true, matchPhysical);
				}
			}
			_ship.BlueprintHistory.PushUndoSeparator();

			// Pause if any removal was not contiguous
			_editor.PauseIfNotContiguous(_ship);
		}

		#endregion

		#region Blueprint Door Modification

		/// <summary>
		/// Gets whether a blueprint door can be added at the provided location in the blueprints.
		/// </summary>
		public bool CanAddBlueprintDoor(DoorLocation doorLoc) {
			return _ship.BlueprintDoors.CanAddDoorAt(doorLoc);
		}

		/// <summary>
		/// Requests that a blueprint door be added at the provided location in the blueprints.
		/// </summary>
		public void RequestAddBlueprintDoor(DoorLocation doorLoc, bool matchPhysical) {
			_requestAddBlueprintDoorRpc.Invoke(doorLoc, matchPhysical, RpcReceivers.Owner);
		}

		[Rpc]
		void RequestAddBlueprintDoorRpc(DoorLocation doorLoc, bool matchPhysical) {
			if(!CanAddBlueprintDoor(doorLoc)) return;

			_ship.BlueprintHistory.PushUndoSeparator();
			// We don't tell the physical info to repair
			_ship.BlueprintDoors.AddBlueprintDoor(doorLoc, true, matchPhysical);
			_ship.BlueprintHistory.PushUndoSeparator();
		}

		/// <summary>
		/// Gets whether a blueprint door exists at the provided location.
		/// </summary>
		public bool CanRemoveBlueprintDoor(DoorLocation doorLoc) {
			return _ship.BlueprintDoors.HasDoorAt(doorLoc);
		}

		/// <summary>
		/// Requests that a blueprint door at the provided location be removed.
		/// </summary>
		public void RequestRemoveBlueprintDoor(DoorLocation doorLoc, bool matchPhysical) {
			_requestRemoveBlueprintDoorRpc.Invoke(doorLoc, matchPhysical, RpcReceivers.Owner);
		}

		[Rpc]
		void RequestRemoveBlueprintDoorRpc(DoorLocation doorLoc, bool matchPhysical) {
			if(!CanRemoveBlueprintDoor(doorLoc)) return;

			_ship.BlueprintHistory.PushUndoSeparator();
			_ship.BlueprintDoors.RemoveBlueprintDoor(doorLoc, true, matchPhysical);
			_ship.BlueprintHistory.PushUndoSeparator();
		}

		#endregion

		#region Player Index Modification
		/// <summary>
		/// Requests that the ship's player index be set to the provided value.
		/// </summary>
		public void RequestSetPlayerIndex(int playerIndex) {
			_requestSetPlayerIndexRpc.Invoke(playerIndex, RpcReceivers.Owner);
		}

		[Rpc]
		void RequestSetPlayerIndexRpc(int playerIndex) {
			_ship.Metadata.PlayerIndex.RequestChange(playerIndex);
		}

		#endregion

		#region Miscellaneous

		/// <summary>
		/// Requests that the ship be repaired.
		/// </summary>
		public void RequestRepair() {
			_requestRepairRpc.Invoke(RpcReceivers.Owner);
		}

		[Rpc]
		void RequestRepairRpc() {
			_ship.Parts.MatchToBlueprints(false);
			_ship.Parts.RepairAllParts();
			_ship.Doors.MatchToBlueprints(false);
			_ship.Crew.RepopulateCrewmen();

			// Pause if repair
			_editor.PauseIfNotContiguous(_ship);
		}

		/// <summary>
		/// Requests that the ship's physical parts and doors be modified to match its blueprints.
		/// </summary>
		public void RequestMatchPhysicalToBlueprints() {
			_requestMatchPhysicalToBlueprintsRpc.Invoke(RpcReceivers.Owner);
		}

		[Rpc]
		void RequestMatchPhysicalToBlueprintsRpc() {
			_ship.MatchPhysicalToBlueprints();
			_editor.PauseIfNotContiguous(_ship);
		}

		/// <summary>
		/// Requests that the ship's blueprint parts and doors be modified to match its physical.
		/// </summary>
		public void RequestMatchBlueprintsToPhysical() {
			_requestMatchBlueprintsToPhysicalRpc.Invoke(RpcReceivers.Owner);
		}

		[Rpc]
		void RequestMatchBlueprintsToPhysicalRpc() {
			_ship.BlueprintHistory.ClearAllHistory();
			_ship.MatchBlueprintsToPhysical();
		}

		/// <summary>
		/// Requests that the ship's last modification be undone.
		/// </summary>
		public void RequestUndo() {
			_requestUndoRpc.Invoke(RpcReceivers.Owner);
		}

		[Rpc]
		void RequestUndoRpc() {
			if(_ship.BlueprintHistory.CanUndo) {
				_ship.BlueprintHistory.PerformUndo();
				// Pause if we undid a discontiguous change
				_editor.PauseIfNotContiguous(_ship);
			}
		}

		/// <summary>
		/// Requests that the ship's last undo be redone.
		/// </summary>
		public void RequestRedo() {
			_requestRedoRpc.Invoke(RpcReceivers.Owner);
		}

		[Rpc]
		void RequestRedoRpc() {
			if(_ship.BlueprintHistory.CanRedo) {
				_ship.BlueprintHistory.PerformRedo();
				// Pause if we redid a discontiguous change
				_editor.PauseIfNotContiguous(_ship);
			}
		}

		#endregion
	}
}
