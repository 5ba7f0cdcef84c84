/*
 * Product type codes and distribution channel names, with None as zero.
 */
using UnityEngine;
using Platform;

namespace Platform
{
	/// <summary>
	/// Product type.
	/// </summary>
	internal enum ProductType {
		infl = 0,
		mech = 1
	
		}
	
	
	
	public enum ChannelName{
		None = 0,
		zenvalor,
		uc_platform,
		huawei,
		lenovo_open,
		nearme_vivo,
		xiaomi_app,
		oppo,
		dangle,
		baidu,
		flyme,
		xinuuu,
		/// <summary>
		/// The underscore is needed because a C# identifier cannot begin with a digit.
		/// </summary>
		_360_assistant,
		letv_sdk,
		gionee,
		coolpad_sdk,
		jalnonia
	}
}
