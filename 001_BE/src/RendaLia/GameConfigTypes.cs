/*
 * Defines the store and event data of the game config and how its icons are fetched. DBGameConfig
 * holds the lists, and its query methods filter them by kind, type, unit, method or keycode for
 * the store pages, while isAllow answers feature switches from Permits. Banks, packages, providers
 * and event details each pass their icon name to ConfigSprite.Load, which picks a web download,
 * the LoadAssets loader or Resources. DBevents.LoadAllSprite waits until every detail's icon has
 * answered before it signals.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RendaLia
{
    /// <summary>Package and provider kinds in the game config (bank top-up is 7, cash-out 9).</summary>
    public enum PackageType
    {
        NormalCard = 1,
        Card = 2,
        GetCard = 3,
        SMSCard = 4
    }

    /// <summary>Icons named in the game config: an http address is downloaded, any other name is a local sprite.</summary>
    internal static class ConfigSprite
    {
        /// <summary>
        /// Holds only downloaded sprites, keyed by the full address. Local names are not cached
        /// here, and a failed download stores nothing, so the next Load tries the address again.
        /// </summary>
        static readonly Dictionary<string, Sprite> cache = new Dictionary<string, Sprite>();

        public static void Load(string name, Action<Sprite> callback)
        {
            Sprite sprite;
            // An empty or null name answers null at once, without any lookup.
            if (string.IsNullOrEmpty(name))
            {
                callback(null);
            }
            else if (cache.TryGetValue(name, out sprite))
            {
                callback(sprite);
            }
            else if (name.StartsWith("http"))
            {
                MIUtils.DowndLoadTexture2D(name, (ok, texture) =>
                {
                    // The sprite covers the whole texture and has a centred pivot. ok is false
                    // whenever no texture was decoded, so the texture is only read when it exists.
                    sprite = ok ? Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)) : null;
                    if (sprite != null)
                        cache[name] = sprite;
                    callback(sprite);
                });
            }
            else if (LoadAssets.Instance != null)
            {
                LoadAssets.Instance.LoadSprite(name, callback);
            }
            else
            {
                // Without the asset loader, the sprite comes from Resources, which gives null when
                // no asset has that name.
                callback(Resources.Load<Sprite>(name));
            }
        }
    }

    public class PaymentMethod
    {
        public string Name { get; set; }
        public string Method { get; set; }
        public int useBank { get; set; }
        /// <summary>0 top-up, 1 cash-out.</summary>
        public int kind { get; set; }
    }

    public class BankInfo
    {
        public string bank_code { get; set; }
        public string bank_name { get; set; }
        public string method { get; set; }
        public bool cashout { get; set; }
        public string iconName { get; set; }

        public void LoadSprice(Action<Sprite> callback) { ConfigSprite.Load(iconName, callback); }
    }

    public class ChargePackageInfo
    {
        public int ProductId { get; set; }
        public string packageId { get; set; }
        public byte type { get; set; }
        public byte unit { get; set; }
        public int VNDPrice { get; set; }
        public int Money { get; set; }
        /// <summary>Bonus in percent.</summary>
        public int Bonus { get; set; }
        public int maxPurchase { get; set; }
        public string packageName { get; set; }
        public string imageSpite { get; set; }
        /// <summary>SMS text with {0} for the short order id.</summary>
        public string packparams { get; set; }

        public string ShowPrice
        {
            get { return Utilities.formatMoney(VNDPrice) + " VNĐ"; }
        }

        public string BonusShow
        {
            // A Bonus of 20 shows as +20%, and a zero or negative bonus shows nothing.
            get { return Bonus > 0 ? "+" + Bonus + "%" : string.Empty; }
        }

        public void LoadSprice(Action<Sprite> callback) { ConfigSprite.Load(imageSpite, callback); }
    }

    /// <summary>A phone-card network.</summary>
    public class Provider
    {
        public string Name { get; set; }
        public string Keycode { get; set; }
        public string IconName { get; set; }
        public byte type { get; set; }
        /// <summary>Card values this network takes; empty takes any.</summary>
        public List<int> prices { get; set; }

        public void LoadSprice(Action<Sprite> callback) { ConfigSprite.Load(IconName, callback); }

        public bool IstopupPriceValids(string price)
        {
            int value;
            // The price must parse as a whole number. 50000 parses, while 50.000 or an empty text
            // returns false before the list is checked.
            if (!int.TryParse(price, out value))
                return false;
            // With prices [10000, 50000], 50000 is accepted and 20000 refused. A null or empty
            // list accepts every parsed value.
            return prices == null || prices.Count == 0 || prices.Contains(value);
        }
    }

    public class DBeventsDetail
    {
        public string imageUrl { get; set; }
        /// <summary>0 nothing, 1 open openUrl, 2 open the inbox.</summary>
        public int openType { get; set; }
        public string openUrl { get; set; }

        public void LoadSprice(Action<Sprite> callback) { ConfigSprite.Load(imageUrl, callback); }
    }

    public class DBevents
    {
        public string name { get; set; }
        public List<DBeventsDetail> Details { get; set; }

        public DBevents()
        {
            Details = new List<DBeventsDetail>();
        }

        /// <summary>Loads every detail image, then calls done once.</summary>
        public void LoadAllSprite(Action done)
        {
            // left counts the icons still outstanding. Each callback lowers it whatever sprite it
            // got, so done runs after the last answer even when some icons failed.
            int left = Details.Count;
            // With no details, done runs at once, since no callback would ever bring the count to
            // zero.
            if (left == 0)
            {
                done();
                return;
            }
            foreach (var detail in Details)
            {
                detail.LoadSprice(sp =>
                {
                    left--;
                    if (left == 0)
                        done();
                });
            }
        }
    }

    /// <summary>The per-CPID game config from the game service (GetGameConfig).</summary>
    public class DBGameConfig
    {
        public string hotLine { get; set; }
        public List<DBevents> Events { get; set; }
        /// <summary>Switchable features by name (see isAllow).</summary>
        public Dictionary<string, bool> Permits { get; set; }
        public List<PaymentMethod> Methods { get; set; }
        public List<ChargePackageInfo> Packages { get; set; }
        public List<BankInfo> Banks { get; set; }
        public List<Provider> Providers { get; set; }

        public DBGameConfig()
        {
            // Every collection starts empty, so a new config answers each query with an empty list
            // and isAllow with false.
            Events = new List<DBevents>();
            Permits = new Dictionary<string, bool>();
            Methods = new List<PaymentMethod>();
            Packages = new List<ChargePackageInfo>();
            Banks = new List<BankInfo>();
            Providers = new List<Provider>();
        }

        /// <summary>A feature is allowed only when the config switches it on.</summary>
        public bool isAllow(string permit)
        {
            bool allowed;
            // A name that is null, absent from Permits or mapped to false is refused.
            return permit != null && Permits != null && Permits.TryGetValue(permit, out allowed) && allowed;
        }

        public List<PaymentMethod> PaymentMethods(int kind)
        {
            return Methods.FindAll(m => m.kind == kind);
        }

        public List<ChargePackageInfo> GetPackages(byte type, byte unit)
        {
            // A package must match both type and unit, so each unit of the same type gets its own
            // list.
            return Packages.FindAll(p => p.type == type && p.unit == unit);
        }

        public List<BankInfo> GetBanks(string method)
        {
            // Banks are split by their cashout flag: this returns the top-up ones and
            // GetBankCashOut the rest. The method is matched ignoring case, so bank equals BANK.
            return Banks.FindAll(b => !b.cashout && string.Equals(b.method, method, StringComparison.OrdinalIgnoreCase));
        }

        public List<BankInfo> GetBankCashOut(string method)
        {
            return Banks.FindAll(b => b.cashout && string.Equals(b.method, method, StringComparison.OrdinalIgnoreCase));
        }

        public List<Provider> GetProviders(byte type)
        {
            // Returns every provider of the type, possibly none, whereas the keycode overload
            // below returns a single provider.
            return Providers.FindAll(p => p.type == type);
        }

        public Provider GetProviders(string keycode)
        {
            // Returns the first provider whose keycode matches ignoring case, or null when none
            // does.
            return Providers.Find(p => string.Equals(p.Keycode, keycode, StringComparison.OrdinalIgnoreCase));
        }
    }
}
