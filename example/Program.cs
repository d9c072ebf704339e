// Does Unity's part and no more: creates the GameManager game object and calls Start(). A short Lua
// chunk then stands for the game's Lua side, which starts billing after login and buys one pack.
using UnityEngine;

GameObject gameObject = new GameObject("GameManager");
gameObject.AddComponent<GameManager>().Start();

GameManager.lua.DoString(@"
io.stdout:setvbuf('no')
UserData = { id = 10001 }
function call_message_box(kind, text) print('Lua call_message_box', kind, text) end
function close_pay_ui() print('Lua close_pay_ui') end
function GetGoldByGiftPack(giftPackageID) print('Lua GetGoldByGiftPack', giftPackageID) return 600 end
function CheckUIByPayResult(giftPackageID) print('Lua CheckUIByPayResult', giftPackageID) end
function sendPorductToServer(json, sku, token, signature, giftPackageID, count, toUser)
    print('Lua sendPorductToServer', json, sku, token, signature, giftPackageID, count, toUser)
end
");

channelSDK.instance.LoadOrderInfoInLocal();
channelSDK.instance.ProcessBuy(1, 1005, "600 Gold", 1, "gold_600", "6.0", 0, 0, false);
