/*
 * Plain data holder of six public string fields with no logic; none of the code shown here reads
 * or writes them.
 */
using UnityEngine;
using LuaInterface;
namespace LuaFramework
{
    public class Productdata
    {
         public string strJson;
         public string strToken;
         public string strSignature;
         public string strSku;
         public string strPackid;
         public string ToUser;
    }
}
