/*
 * Requests the shop's product list after the net.CYTATEC session starts, picks each product's id
 * for the current distribution channel and registers those ids, plus five fixed power-cell ids,
 * with PurchaseManager. A failed request or a response that is not a list shows the ClientDisabled
 * fatal, and the job does not complete.
 */
using System.Collections.Generic;
using rpc;
using Platform;

public class InitShop : utils.BatchJob
{
    public InitShop()
    {
        AddDependency(typeof(InitCYTATEC));
    }
    
    public override void Perform()
    {
        net.ResponsePromise promise = Shop.items();
            promise.onSuccess = OnShopItemsSuccess;
            promise.onFailure = OnShopItemsFailure;
    }

    void OnShopItemsSuccess(object data)
    {        
        if(data is List<object>)
        {
            var productIdList = new List<string>();

            // Each element is cast to Dictionary<string, object>, so an element of another type
            // throws InvalidCastException; a missing id key throws KeyNotFoundException.
            foreach(Dictionary<string, object> product in (data as List<object>))
            {
                // lenovo_open reads pid_lenovo, coolpad_sdk reads pid_coolpad, and every other
                // channel reads pid.
                if(ChannelManager.IsChannel(ChannelName.lenovo_open))
                {
                    productIdList.Add(product["pid_lenovo"].ToString());
                }
                else if(ChannelManager.IsChannel(ChannelName.coolpad_sdk))
                {
                    productIdList.Add(product["pid_coolpad"].ToString());
                }
                else
                {
                    productIdList.Add(product["pid"].ToString());
                }
            }

            // Powercell products, added manually to the server's list.
            productIdList.Add("dos.powercell10.test1");
            productIdList.Add("dos.powercell20.test1");
            productIdList.Add("dos.powercell45.test1");
            productIdList.Add("dos.powercell75.test1");
            productIdList.Add("dos.powercell150.test1");

            PurchaseManager.setProducts(productIdList.ToArray());
			OnComplete();
        }
        else
        {
            // A non-list payload goes down the failure path and is logged as code=200.
            OnShopItemsFailure(200);
        }
    }

    void OnShopItemsFailure(int code)
    {
        utils.StatsManager.init_failed(GetType().Name);

        string msg = "InitShop failed: code=" + code;

        Logger.Crash(msg);

        UI.Fatals.ClientDisabled();
    }
}
