/*
 * Enums for a tweak's outcome, its tab, and two key groupings.
 */
namespace VelraRa.Core.Tweaks;

public enum ResultKind { Applied, Skipped, FailedReverted, FailedNeedsUndo, Undone, UndoFailed }

public enum TweakTab { General, Low, Mid, High, Services, Network, Advanced, Graphics }

public enum KeyGroup { ConnectedInterfaces, PhysicalAdapters }
