/*
 * Plain data holder for a share request. ToJsonData flattens it into a LitJson JsonData object for
 * the SDK. The scope and type fields are meant to hold the SCOPE_ and TYPE_ constants declared at
 * the top.
 */
using LitJson;
using System.Collections.Generic;
using UnityEngine;

namespace BrivoRix.Unity3d
{
    public class ShareInfo
    {
        //Share Type and Scope Companion
        public const string SCOPE_TOUSER = "SCOPE_TOUSER";
        public const string SCOPE_MULTIUSER = "SCOPE_MULTIUSER";
        public const string SCOPE_CIRCLE = "SCOPE_CIRCLE";
        public const string TYPE_INVITE = "TYPE_INVITE";  //有文本、图片（拆为缩略图、大图）、链接、对方OpenId(非必填)时显示邀请标识。
        public const string TYPE_IMAGE = "TYPE_IMAGE";//图片大小不超过32k，没有邀请标识。
        public const string TYPE_LINK = "TYPE_LINK";//有文本、图片（拆为缩略图、大图）、链接，有邀请标识。
        public const string TYPE_VIDEO = "TYPE_VIDEO";//对于视频分享Wechat新版本才有, 文字描述，小于32K的缩略图，无邀请标识。

        /**
	     * 分享范围
	     * TYPE_INVITE 有文本、图片（拆为缩略图、大图）、链接、对方OpenId(非必填)时显示邀请标识。
	     * TYPE_IMAGE 图片大小不超过32k，没有邀请标识。
	     * TYPE_LINK 有文本、图片（拆为缩略图、大图）、链接，有邀请标识。
	     */
        public string shareScope;
        public string shareType;
        /** 接受邀请对方的openId */
        public string toUser;
        /** 标题 */
        public string title;
        /** 描述，自定义游戏简介 */
        public string desc;

        /** 图片链接地址 */
        public string image;
        /** 自定义文本字段 */
        public string text;
        /** 自定义链接 */
        public string link;
        /** 接受邀请对方的openId集合 */
        public IList<string> toUserList = new List<string>();

        public string u3dshareThumb;
        public string u3dShareBitmap;

        //For openAPI
        public int shareChannel;
        public string shareCommunity;

        //V 1.6.0. For NtShareAPI
        public string localImage;

        /// <summary>
        /// Builds a flat object. The scope and type are written under the keys "scope" and "type".
        /// shareCommunity and localImage are not written.
        /// </summary>
        public JsonData ToJsonData()
        {
            JsonData jd = new JsonData();
            jd["toUser"] = toUser;
            jd["title"] = this.title;
            jd["desc"] = desc;
            jd["image"] = image;
            jd["text"] = text;
            jd["link"] = link;
            // The list is serialized to a JSON string and stored as a string value. For example,
            // ["a","b"] is stored as a string, not as a nested array.
            jd["toUserList"] = JsonMapper.ToJson(toUserList);
            jd["u3dshareThumb"] = u3dshareThumb;
            jd["u3dShareBitmap"] = u3dShareBitmap;
            jd["scope"] = shareScope;
            jd["type"] = shareType;
            jd["shareChannel"] = shareChannel;
            return jd;
        }
    }
}
