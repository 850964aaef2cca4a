/*
 * Declares unlock, store button and store item states. Undefined equals Buy, and None and
 * Available equal Stored, so these pairs cannot be told apart at run time.
 */
using Evrerel.BillingSystem;

public enum UnlockMode
{
  Buy,
  Twitter,
  Facebook,
  Subscribe,

  Undefined = Buy,
}

public enum StoreActionButtonState
{
  Undefined,
  Buy,
  Wait,
  Download,
  Pause,
  Open,
}

public enum StoreItemState
{
  Stored,
  StoreItemBought,
  Installed,

  None = Stored,
  Available = Stored,
}
