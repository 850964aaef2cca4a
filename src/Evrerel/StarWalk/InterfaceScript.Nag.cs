namespace Evrerel.StarWalk
{
	// The nag screen's list of unlocks.
	public partial class InterfaceScript
	{
		INagProvider _nagProvider;

		/// <summary>
		/// Read from StreamingAssets/nag.json when first asked for.
		/// </summary>
		public INagProvider nagProvider
		{
			get { return _nagProvider ?? (_nagProvider = new NagProvider("nag.json")); }
		}
	}
}
