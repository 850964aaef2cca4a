using System;

// The names the store screens give to StoreEntry's states and unlock modes: a not yet bought
// entry is Stored, and the plain unlock mode without an icon is Undefined.
public static class StoreEntryState { public const StoreItemState Uninstalled = StoreItemState.Stored; }
public static class StoreState { public const StoreItemState Purchasable = StoreItemState.Stored; }
public static class InappState { public const StoreItemState Active = StoreItemState.Stored; }
public static class StoreItemUnlockMode { public const UnlockMode Buy = UnlockMode.Buy; }
public static class StoreEntryUnlockMode { public const UnlockMode LiteVersion = UnlockMode.Undefined; }

public enum BubbleType
{
	None,
	Star,
	Special,
	Band = Special,
}
