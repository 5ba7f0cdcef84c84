namespace BrivoRix.Unity3d
{
	/// <summary>
	/// The code for checking whether the order is ready to pay.
	/// </summary>
    public enum OrderStatus
    {
		/// <summary>
		/// the order is preparing
		/// </summary>
        OS_PREPARING = 0,
		/// <summary>
		/// the order is checking with client SDK
		/// </summary>
        OS_SDK_CHECKING,
		/// <summary>
		/// the order is ready with client SDK
		/// </summary>
        OS_SDK_CHECK_OK,
		/// <summary>
		/// the order is not ready with client SDK
		/// </summary>
        OS_SDK_CHECK_ERR,
		/// <summary>
		/// the order is checking with game server
		/// </summary>
        OS_GS_CHECKING,
		/// <summary>
		/// the order is ready with client game server
		/// </summary>
        OS_GS_CHECK_OK,
		/// <summary>
		/// the order is not ready with client game server
		/// </summary>
        OS_GS_CHECK_ERR,
		/// <summary>
		/// the order is not ready with product Id
		/// </summary>
		OS_WRONG_PRODUCT_ID,
    }
}
