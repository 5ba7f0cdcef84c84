namespace UI
{
	// What the influence store (IAPController) offers: the packs of one product type, under a title.
	public class IAPConfig
	{
		public string ProductType = "infl";
		public string Title = "influencePurchase_Common_Header";
	}
}
