/*
 * Gives a client one entry point for changing a ship: blueprint parts and doors, command queues,
 * the ship name, undo and redo, and self-destruct. Each public Request method sends an RPC
 * addressed to the ship's owner, and the matching private Rpc method makes the change where it is
 * received. Blueprint handlers recheck the same Can methods the caller uses, so an invalid request
 * is dropped without error. Each applied blueprint edit is wrapped in undo separators. Command
 * requests instead change the local command queue first and then send the same change on.
 */
using Halfling.Geometry;
using Halfling.Network;
using Halfling.Network.Rpc;
using Halfling.Timing;
using ZennoVik.Ships;
using ZennoVik.Ships.Commands;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;
using System;

namespace ZennoVik.Game {
    internal class PlayerShipInterface {
        public IChannel RpcChannel { get; private set; }

        public bool IsOwned => _ship.IsOwned;

        /// <summary>
        /// The ship every request and handler acts on; the constructor rejects null, so it is
        /// always set.
        /// </summary>
        private readonly Ship _ship;

        /// <summary>
        /// Set by the first self-destruct handler call and never cleared, so repeat requests on
        /// this instance do nothing.
        /// </summary>
        private bool _isSelfDestructing;

        /// <summary>
        /// No invoker field is assigned in this class. They are left to the RegisterRpcsFor call in
        /// the constructor, each naming its handler in the attribute.
        /// </summary>
        [RpcInvoker(nameof(RequestAddBlueprintPartRpc))]
        private RpcActionInvoker<PartRules, IntVector2D, int, bool> _requestAddBlueprintPartRpc;

        [RpcInvoker(nameof(RequestRemoveBlueprintPartRpc))]
        private RpcActionInvoker<IntVector2D> _requestRemoveBlueprintPartRpc;

        [RpcInvoker(nameof(RequestRemoveBlueprintPartsRpc))]
        private RpcActionInvoker<IntRect> _requestRemoveBlueprintPartsRpc;

        [RpcInvoker(nameof(RequestAddBlueprintDoorRpc))]
        private RpcActionInvoker<DoorLocation> _requestAddBlueprintDoorRpc;

        [RpcInvoker(nameof(RequestRemoveBlueprintDoorRpc))]
        private RpcActionInvoker<DoorLocation> _requestRemoveBlueprintDoorRpc;


        [RpcInvoker(nameof(RequestGiveCommandRpc))]
        private RpcActionInvoker<Command, bool> _requestGiveCommandRpc;

        [RpcInvoker(nameof(RequestGiveMicroCommandRpc))]
        private RpcActionInvoker<MicroCommand, bool> _requestGiveMicroCommandRpc;

        [RpcInvoker(nameof(RequestUpdateCommandRpc))]
        private RpcActionInvoker<Command> _requestUpdateCommandRpc;

        [RpcInvoker(nameof(RequestUpdateMicroCommandRpc))]
        private RpcActionInvoker<MicroCommand> _requestUpdateMicroCommandRpc;

        [RpcInvoker(nameof(RequestRemoveCommandRpc))]
        private RpcActionInvoker<long> _requestRemoveCommandRpc;

        [RpcInvoker(nameof(RequestRemoveMicroCommandRpc))]
        private RpcActionInvoker<long> _requestRemoveMicroCommandRpc;


        [RpcInvoker(nameof(RequestSelfDestructRpc))]
        private RpcActionInvoker _requestSelfDestructRpc;

        [RpcInvoker(nameof(RequestSetShipNameRpc))]
        private RpcActionInvoker<string> _requestSetShipNameRpc;

        [RpcInvoker(nameof(RequestUndoRpc))]
        private RpcActionInvoker _requestUndoRpc;

        [RpcInvoker(nameof(RequestRedoRpc))]
        private RpcActionInvoker _requestRedoRpc;


        public PlayerShipInterface(Ship ship, IChannel rpcChannel, Messenger mes) {
            if (ship == null) {
                throw new ArgumentNullException(nameof(ship));
            } else if (rpcChannel == null) {
                throw new ArgumentNullException(nameof(rpcChannel));
            }

            _ship = ship;
            RpcChannel = rpcChannel;
            // The reflector receives the game's RPC serializer, whether this side is the server,
            // and the ship owner's id cast to int.
            var rr = new RpcReflector(mes, rpcChannel, ship.GameRoot.RpcSerializer, ship.GameRoot.IsServer, (int)ship.OwnerID);
            rr.RegisterRpcsFor(this);
        }


        /// <summary>
        /// Checks only the local blueprint; the receiving handler repeats the check, so a true
        /// result here does not promise the edit will be applied.
        /// </summary>
        public bool CanAddBlueprintPart(PartRules part, IntVector2D loc, int rot, bool allowOverwrite) {
            if (part == null) {
                throw new ArgumentNullException(nameof(part));
            }

            return _ship.BlueprintParts.IsNewPartValid(part, loc, rot, allowOverwrite, false);
        }

        public void RequestAddBlueprintPart(PartRules part, IntVector2D loc, int rot, bool overwriteExisting) {
            if (part == null) {
                throw new ArgumentNullException(nameof(part));
            }

            _requestAddBlueprintPartRpc.Invoke(part, loc, rot, overwriteExisting, RpcReceivers.Owner);
        }

        public bool CanRemoveBlueprintPart(IntVector2D loc) {
            return _ship.BlueprintParts.HasPartAt(loc);
        }

        public void RequestRemoveBlueprintPart(IntVector2D loc) {
            _requestRemoveBlueprintPartRpc.Invoke(loc, RpcReceivers.Owner);
        }

        /// <summary>
        /// Returns true at the first cell that holds a part; an empty rectangle, or one whose cells
        /// are all empty, gives false.
        /// </summary>
        public bool CanRemoveBlueprintParts(IntRect rect) {
            foreach (var loc in rect) {
                if (CanRemoveBlueprintPart(loc)) {
                    return true;
                }
            }

            return false;
        }

        public void RequestRemoveBlueprintParts(IntRect rect) {
            _requestRemoveBlueprintPartsRpc.Invoke(rect, RpcReceivers.Owner);
        }

        public bool CanAddBlueprintDoor(DoorLocation doorLoc) {
            return _ship.BlueprintDoors.CanAddDoorAt(doorLoc);
        }

        public void RequestAddBlueprintDoor(DoorLocation doorLoc) {
            _requestAddBlueprintDoorRpc.Invoke(doorLoc, RpcReceivers.Owner);
        }

        public bool CanRemoveBlueprintDoor(DoorLocation doorLoc) {
            return _ship.BlueprintDoors.HasDoorAt(doorLoc);
        }

        public void RequestRemoveBlueprintDoor(DoorLocation doorLoc) {
            _requestRemoveBlueprintDoorRpc.Invoke(doorLoc, RpcReceivers.Owner);
        }


        /// <summary>
        /// The command must belong to this ship. It goes into the local queue at once, then to the
        /// owner, whose handler calls GiveCommand rather than GiveLocalCommand. The other command
        /// and micro command requests below keep the same local-then-remote order.
        /// </summary>
        public void RequestGiveCommand(Command command, bool append) {
            if (command == null) {
                throw new ArgumentNullException(nameof(command));
            } else if (command.Ship != _ship) {
                throw new InvalidOperationException("Cannot enqueue a command created for a different ship.");
            }
            _ship.Commands.GiveLocalCommand(command, append);

            _requestGiveCommandRpc.Invoke(command, append, RpcReceivers.Owner);
        }

        public void RequestGiveMicroCommand(MicroCommand microCommand, bool append) {
            if (microCommand == null) {
                throw new ArgumentNullException(nameof(microCommand));
            }
            else if (microCommand.Ship != _ship) {
                throw new InvalidOperationException("Cannot enqueue a micro command created for a different ship.");
            }
            _ship.Commands.GiveLocalMicroCommand(microCommand, append);

            _requestGiveMicroCommandRpc.Invoke(microCommand, append, RpcReceivers.Owner);
        }

        public void RequestUpdateCommand(Command command) {
            if (command == null) {
                throw new ArgumentNullException(nameof(command));
            }
            else if (command.Ship != _ship) {
                throw new InvalidOperationException("Cannot update a command for a different ship.");
            }
            _ship.Commands.UpdateLocalCommand(command);

            _requestUpdateCommandRpc.Invoke(command, RpcReceivers.Owner);
        }

        public void RequestUpdateMicroCommand(MicroCommand microCommand) {
            if (microCommand == null) {
                throw new ArgumentNullException(nameof(microCommand));
            }
            else if (microCommand.Ship != _ship) {
                throw new InvalidOperationException("Cannot update a micro command for a different ship.");
            }
            _ship.Commands.UpdateLocalMicroCommand(microCommand);

            _requestUpdateMicroCommandRpc.Invoke(microCommand, RpcReceivers.Owner);
        }

        /// <summary>
        /// The id is not validated here; the local and the remote removal both receive it as given.
        /// </summary>
        public void RequestRemoveCommand(long commandID) {
            _ship.Commands.RemoveLocalCommand(commandID);
            _requestRemoveCommandRpc.Invoke(commandID, RpcReceivers.Owner);
        }

        public void RequestRemoveMicroCommand(long microCommandID) {
            _ship.Commands.RemoveLocalMicroCommand(microCommandID);
            _requestRemoveMicroCommandRpc.Invoke(microCommandID, RpcReceivers.Owner);
        }

        /// <summary>
        /// Self-destruct, rename, undo and redo make no local change; their effect comes only from
        /// the owner-side handler.
        /// </summary>
        public void RequestSelfDestruct() {
            _requestSelfDestructRpc.Invoke(RpcReceivers.Owner);
        }

        public void RequestSetShipName(string shipName) {
            _requestSetShipNameRpc.Invoke(shipName, RpcReceivers.Owner);
        }


        public void RequestUndo() {
            _requestUndoRpc.Invoke(RpcReceivers.Owner);
        }

        public void RequestRedo() {
            _requestRedoRpc.Invoke(RpcReceivers.Owner);
        }


        /// <summary>
        /// The two separators bracket the whole edit, including any overwritten parts removed and
        /// default parts added, so one undo step covers it.
        /// </summary>
        [Rpc]
        private void RequestAddBlueprintPartRpc(PartRules part, IntVector2D loc, int rot, bool overwriteExisting) {
            if (!CanAddBlueprintPart(part, loc, rot, overwriteExisting)) {
                return;
            }

            _ship.BlueprintHistory.PushUndoSeparator();

            // With overwrite, each part overlapping the new part's footprint is removed, and the
            // cells it covered outside the footprint are refilled with the ship's default part.
            // Example: a 2x2 part at (0,0) overwritten by a 1x1 part at (1,1) is removed, its
            // cells (0,0), (1,0) and (0,1) get default parts, then the new part goes at (1,1).
            if (overwriteExisting) {
                var allRect = new IntRect(loc, part.GetSize(rot));
                foreach (var overwrittenLoc in allRect) {
                    var removed = _ship.BlueprintParts[overwrittenLoc];
                    if (removed != null) {
                        _ship.BlueprintParts.RemoveBlueprintPart(removed, true, false, false);
                        foreach (var defaultPartLoc in removed.Rect) {
                            if (!allRect.Contains(defaultPartLoc)) {
                                _ship.BlueprintParts.CreateBlueprintPart(_ship.Rules.DefaultPart, defaultPartLoc, 0, true, false, false);
                            }
                        }
                    }
                }
            }

            _ship.BlueprintParts.CreateBlueprintPart(part, loc, rot, true, false, false);
            _ship.BlueprintHistory.PushUndoSeparator();
        }

        [Rpc]
        private void RequestRemoveBlueprintPartRpc(IntVector2D loc) {
            if (!CanRemoveBlueprintPart(loc)) {
                return;
            }

            var part = _ship.BlueprintParts[loc];
            _ship.BlueprintHistory.PushUndoSeparator();
            _ship.BlueprintParts.RemoveBlueprintPart(part, true, false, false);
            _ship.BlueprintHistory.PushUndoSeparator();
        }

        /// <summary>
        /// Each cell is rechecked inside the loop instead of relying on the earlier check, since
        /// removing one part can empty other cells of the rectangle. All removals share one undo
        /// step.
        /// </summary>
        [Rpc]
        private void RequestRemoveBlueprintPartsRpc(IntRect rect) {
            if (!CanRemoveBlueprintParts(rect)) {
                return;
            }

            _ship.BlueprintHistory.PushUndoSeparator();
            foreach (var loc in rect) {
                if (CanRemoveBlueprintPart(loc)) {
                    var part = _ship.BlueprintParts[loc];
                    _ship.BlueprintParts.RemoveBlueprintPart(part, true, false, false);
                }
            }
            _ship.BlueprintHistory.PushUndoSeparator();
        }

        [Rpc]
        private void RequestAddBlueprintDoorRpc(DoorLocation doorLoc) {
            if (!CanAddBlueprintDoor(doorLoc)) {
                return;
            }

            _ship.BlueprintHistory.PushUndoSeparator();
            _ship.BlueprintDoors.AddBlueprintDoor(doorLoc, true, false, false);
            _ship.BlueprintHistory.PushUndoSeparator();
        }

        [Rpc]
        private void RequestRemoveBlueprintDoorRpc(DoorLocation doorLoc) {
            if (!CanRemoveBlueprintDoor(doorLoc)) {
                return;
            }

            _ship.BlueprintHistory.PushUndoSeparator();
            _ship.BlueprintDoors.RemoveBlueprintDoor(doorLoc, true, false, false);
            _ship.BlueprintHistory.PushUndoSeparator();
        }


        /// <summary>
        /// These handlers pass the received values straight to the ship's command queue, without
        /// the null and ship checks the public methods make.
        /// </summary>
        [Rpc]
        private void RequestGiveCommandRpc(Command command, bool append) {
            _ship.Commands.GiveCommand(command, append);
        }

        [Rpc]
        private void RequestGiveMicroCommandRpc(MicroCommand microCommand, bool append) {
            _ship.Commands.GiveMicroCommand(microCommand, append);
        }

        [Rpc]
        private void RequestUpdateCommandRpc(Command command) {
            _ship.Commands.UpdateCommand(command);
        }

        [Rpc]
        private void RequestUpdateMicroCommandRpc(MicroCommand microCommand) {
            _ship.Commands.UpdateMicroCommand(microCommand);
        }

        [Rpc]
        private void RequestRemoveCommandRpc(long commandID) {
            _ship.Commands.RemoveCommand(commandID);
        }

        [Rpc]
        private void RequestRemoveMicroCommandRpc(long microCommandID) {
            _ship.Commands.RemoveMicroCommand(microCommandID);
        }

        /// <summary>
        /// The handler turns on automatic full thrust and calls SelfDestruct on every part with the
        /// same two Time arguments.
        /// </summary>
        [Rpc]
        private void RequestSelfDestructRpc() {
            if (_isSelfDestructing) {
                return;
            }
            _isSelfDestructing = true;

            _ship.Thrusters.AutoFullThrust = true;
            foreach (var part in _ship.Parts) {
                part.SelfDestruct((Time)0f, (Time)10f);
            }
        }

        [Rpc]
        private void RequestSetShipNameRpc(string shipName) {
            // The name goes to RequestChange rather than being assigned, leaving acceptance to the
            // ship metadata.
            _ship.Metadata.ShipName.RequestChange(shipName);
        }


        /// <summary>
        /// Undo and redo are skipped when the history has nothing to apply, so extra requests are
        /// ignored.
        /// </summary>
        [Rpc]
        private void RequestUndoRpc() {
            if (_ship.BlueprintHistory.CanUndo) {
                _ship.BlueprintHistory.PerformUndo();
            }
        }

        [Rpc]
        private void RequestRedoRpc() {
            if (_ship.BlueprintHistory.CanRedo) {
                _ship.BlueprintHistory.PerformRedo();
            }
        }
    }
}
