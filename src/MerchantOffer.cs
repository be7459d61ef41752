/*
 * Builds the merchant's offers for a day. GenerateOffers makes OffersPerDay offers, each with a
 * random kind and a price of 1 to 3 coins. Gadget offers also get a random gadget index, and
 * potion, scroll and immediate-effect offers get an effect index. Offer indexes run from 0 to 2 in
 * the order the offers are made.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>What the merchant offers to sell for coins.</summary>
    public class MerchantOffer
    {
        public enum MerchantOfferType
        {
            Potion,
            Scroll,
            Heal,
            ImmediateEffect,
            OtherGadget,
            PriestProtection
        }

        public const int OffersPerDay = 3;
        public const int OtherGadgetsCount = 9;

        public int Index;
        public int Price;
        public MerchantOfferType Type;
        public int? TypeIndex;

        /// <summary>The offers of the day: a kind each, an effect or gadget where the kind needs one, and a price.</summary>
        public static List<MerchantOffer> GenerateOffers(PlayerCustom merchant)
        {
            var offers = new List<MerchantOffer>();
            List<Effect> effects = EffectManager.GetEffects();
            for (int i = 0; i < OffersPerDay; i++)
            {
                // Integer Random.Range excludes its upper bound, so any of the six kinds can come,
                // each equally likely.
                var type = (MerchantOfferType)Random.Range(0, System.Enum.GetValues(typeof(MerchantOfferType)).Length);
                int? typeIndex = null;
                // Gadget offers pick one of indexes 0 to 8; Heal and PriestProtection keep a null
                // TypeIndex.
                if (type == MerchantOfferType.OtherGadget)
                    typeIndex = Random.Range(0, OtherGadgetsCount);
                else if (type == MerchantOfferType.Potion || type == MerchantOfferType.Scroll || type == MerchantOfferType.ImmediateEffect)
                {
                    // With no effects to offer, an effect kind falls back to Heal, which needs no
                    // index. Otherwise the offer stores the RealIndex from the balancing data of
                    // one effect taken through Grab, not its position in the list.
                    if (effects.Count == 0)
                        type = MerchantOfferType.Heal;
                    else
                        typeIndex = BalancingValues.GetModifiedEffectData(effects.Grab(1).First()).RealIndex;
                }
                // Random.Range(0, 3) gives 0, 1 or 2, so the price is 1, 2 or 3.
                offers.Add(new MerchantOffer { Index = i, Price = 1 + Random.Range(0, 3), Type = type, TypeIndex = typeIndex });
            }
            return offers;
        }
    }
}
