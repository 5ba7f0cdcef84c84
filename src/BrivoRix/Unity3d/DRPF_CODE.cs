namespace BrivoRix.Unity3d
{
	/// <summary>
	/// The code for checking DRPF result source.
	/// </summary>
    public enum DRPF_CODE
    {
		/// <summary>
		/// success
		/// </summary>
        DRPF_SUCCESS = 0,
		/// <summary>
		/// error: no projectid in DRPF
		/// </summary>
        DRPF_ERR_NO_PROJECT = 1,
		/// <summary>
		/// error: no source in DRPF
		/// </summary>
        DRPF_ERR_NO_SOURCE = 2,
		/// <summary>
		/// error: no type in DRPF
		/// </summary>
        DRPF_ERR_NO_TYPE = 3,
		/// <summary>
		/// error: drpf string invalid, and can not be parsed to json 
		/// </summary>
        DRPF_ERR_JSON = 4,
		/// <summary>
		/// error: drpf string input is invalided, e.g.input value is null or empty string
		/// </summary>
		DRPF_ERR_INVALID_INPUT_JSON = 5
    }
}
