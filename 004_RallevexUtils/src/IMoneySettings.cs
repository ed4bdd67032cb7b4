/*
 * Looks up the MoneySetting that belongs to a given IDType Type.
 */
using System;

namespace Rallevex.Utils
{
    public interface IMoneySettings
    {
        MoneySetting GetSetting(Type idType);
    }
}
