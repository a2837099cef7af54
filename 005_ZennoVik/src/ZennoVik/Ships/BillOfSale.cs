/*
 * Tallies the money side of a ship change: per-name construction costs and deconstruction refunds,
 * crew hires and fires, and a lump repair total, from which it derives subtotals and a marked-up
 * text summary. Bills and their line items come from object pools and are reference counted.
 * Destroy clears a bill, which releases every dictionary entry back to its pool, before the bill
 * itself is recycled. A caller gets a bill from Alloc, feeds it ShipUpdateInfo through the
 * physical or the blueprint method, and then reads the totals or calls ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Halfling.Pooling;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;


namespace ZennoVik.Ships
{
    class BillOfSale : ReferenceCounted
    {
        /// <summary>
        /// One line item, a count and a per-item price, pooled and reference counted like the bill
        /// that owns it.
        /// </summary>
        public class ItemSaleDetails : ReferenceCounted
        {
            public int Count { get; set; }  // NOTE: can be negative
            public int MoneyPerItem { get; set; }  // NOTE: always positive
            /// <summary>
            /// A negative count yields a negative total: 3 at 50 gives 150, and -2 at 50 gives
            /// -100.
            /// </summary>
            public int TotalMoney { get { return Count * MoneyPerItem; } }


            /// <summary>
            /// Registers how the pool creates instances, and resets the reference count to 1 each
            /// time an instance is handed out, so a recycled item starts with a single owner.
            /// </summary>
            static ItemSaleDetails()
            {
                ObjectPool<ItemSaleDetails>.Allocator = () => new ItemSaleDetails();
                ObjectPool<ItemSaleDetails>.Initializer = (ref ItemSaleDetails isd) => isd._refCount = 1;
            }


            /// <summary>
            /// Private so that instances only come from the pool through Alloc.
            /// </summary>
            private ItemSaleDetails()
            {
            }


            public void Clear()
            {
                Count = 0;
                MoneyPerItem = 0;
            }


            /// <summary>
            /// Both values are overwritten after taking from the pool, so nothing from an earlier
            /// use carries over.
            /// </summary>
            public static ItemSaleDetails Alloc(int initialCount, int initialMoneyPerItem)
            {
                var itemSaleDetails = ObjectPool<ItemSaleDetails>.Alloc();
                itemSaleDetails.Count = initialCount;
                itemSaleDetails.MoneyPerItem = initialMoneyPerItem;
                return itemSaleDetails;
            }


            /// <summary>
            /// Zeroes the values before handing the instance back to the pool.
            /// </summary>
            protected override void Destroy()
            {
                Clear();
                ObjectPool<ItemSaleDetails>.Recycle(this);
            }
        }


        /// <summary>
        /// The crew items belong to the bill for its whole pooled life: Clear only zeroes them and
        /// never releases them, so they are reused along with the bill.
        /// </summary>
        public readonly ItemSaleDetails CrewHireCost = ItemSaleDetails.Alloc(0, 0);
        public readonly ItemSaleDetails CrewFireRefund = ItemSaleDetails.Alloc(0, 0);
        /// <summary>
        /// Sorted by item name, which fixes the order of the lines in ToString.
        /// </summary>
        public readonly SortedDictionary<string, ItemSaleDetails> ConstructionCosts = new SortedDictionary<string, ItemSaleDetails>();
        public readonly SortedDictionary<string, ItemSaleDetails> DeconstructionRefunds = new SortedDictionary<string, ItemSaleDetails>();
        /// <summary>
        /// Repairs are kept as one sum rather than itemized.
        /// </summary>
        public int TotalRepairsCost;


        /// <summary>
        /// Construction minus deconstruction only, leaving out repairs and crew.
        /// </summary>
        public int ConstructionDeconstructionSubtotal
        {
            get
            {
                return ConstructionCosts.Values.Sum(isd => isd.TotalMoney)
                        - DeconstructionRefunds.Values.Sum(isd => isd.TotalMoney);
            }
        }
        /// <summary>
        /// Everything the player pays: repairs, hiring and construction.
        /// </summary>
        public int CostsSubtotal
        {
            get
            {
                return TotalRepairsCost + CrewHireCost.TotalMoney + ConstructionCosts.Values.Sum(isd => isd.TotalMoney);
            }
        }
        /// <summary>
        /// Everything returned to the player: fired crew and deconstruction.
        /// </summary>
        public int RefundsSubtotal
        {
            get
            {
                return CrewFireRefund.TotalMoney + DeconstructionRefunds.Values.Sum(isd => isd.TotalMoney);
            }
        }
        /// <summary>
        /// Positive means the player pays and negative means a refund; with costs of 500 and
        /// refunds of 800 the result is -300.
        /// </summary>
        public int TotalCostOrRefund
        {
            get { return CostsSubtotal - RefundsSubtotal; }
        }


        /// <summary>
        /// Same pool setup as the line items: each bill handed out starts with a reference count of
        /// 1.
        /// </summary>
        static BillOfSale()
        {
            ObjectPool<BillOfSale>.Allocator = () => new BillOfSale();
            ObjectPool<BillOfSale>.Initializer = (ref BillOfSale bos) => bos._refCount = 1;
        }


        private BillOfSale()
        {
        }


        /// <summary>
        /// Pooled entries are released before the dictionaries are emptied so that they return to
        /// their pool. The crew items are only zeroed, because the bill keeps them.
        /// </summary>
        public void Clear()
        {
            TotalRepairsCost = 0;
            CrewHireCost.Clear();
            CrewFireRefund.Clear();
            foreach (var isd in ConstructionCosts.Values)
                isd.Release();
            ConstructionCosts.Clear();
            foreach (var isd in DeconstructionRefunds.Values)
                isd.Release();
            DeconstructionRefunds.Clear();
        }


        /// <summary>
        /// An existing name only gains count, and the new price is ignored: adding Hull at 100 and
        /// then Hull at 120 with a count of 2 gives 3 at 100.
        /// </summary>
        public void AddConstructionCost(string itemName, int costPerItem, int count = 1)
        {
            ItemSaleDetails isd;
            if (ConstructionCosts.TryGetValue(itemName, out isd))
            {
                isd.Count += count;
                return;
            }
            isd = ItemSaleDetails.Alloc(count, costPerItem);
            ConstructionCosts.Add(itemName, isd);
        }


        /// <summary>
        /// Same merge rule as construction, where the first refund price seen for a name is kept.
        /// </summary>
        public void AddDeconstructionRefund(string itemName, int refundPerItem, int count = 1)
        {
            ItemSaleDetails isd;
            if (DeconstructionRefunds.TryGetValue(itemName, out isd))
            {
                isd.Count += count;
                return;
            }
            isd = ItemSaleDetails.Alloc(count, refundPerItem);
            DeconstructionRefunds.Add(itemName, isd);
        }


        /// <summary>
        /// Removed doors and parts are refunded at their SaleRefund. Hole doors and parts spawned
        /// from destroyed parts are skipped. Each removed part also adds its repair cost to the
        /// repair total.
        /// </summary>
        public void AddPhysicalShipUpdateInfo(ShipUpdateInfo sui)
        {
            // Add deconstruction costs
            foreach (Door door in sui.DoorsToRemove)
            {
                // Don't add holes to the bill of sale
                if (door.Rules.IsHole) continue;

                AddDeconstructionRefund(door.Rules.Name, door.Rules.SaleRefund);
            }
            foreach (Part part in sui.PartsToRemove)
            {
                // Don't count parts spawned from destroyed parts on round sale
                if (part.SpawnedFromDestroyed) continue;

                AddDeconstructionRefund(part.Rules.Name, part.Rules.SaleRefund);

                // Add whatever it costs to repair the deconstructed part to the total costs
                TotalRepairsCost += part.CostToRepair;
            }

            // Add construction costs
            foreach (var part in sui.PartsToAdd)
                AddConstructionCost(part.Rules.Name, part.Rules.Cost);
            // Added parts and doors are charged at their full Cost.
            foreach (var door in sui.DoorsToAdd)
                AddConstructionCost(door.Rules.Name, door.Rules.Cost);

            // Add repair amounts
            foreach (Part part in sui.PartsToRepair)
                TotalRepairsCost += part.CostToRepair;

            // Add sales
            foreach (var ship_amount in sui.CrewToHireOrFire)
            {
                var ship = ship_amount.Key;
                var amount = ship_amount.Value;
                // A positive amount hires, a negative amount fires, and zero is ignored. The
                // per-item price is overwritten with each ship's rate, so across several ships the
                // last ship's rate applies to the whole count.
                if (amount > 0)
                {
                    CrewHireCost.Count += amount;
                    CrewHireCost.MoneyPerItem = ship.Rules.Crew.CostPerCrewman;
                }
                else if (amount < 0)
                {
                    // The amount is negative here, so subtracting it raises the count: -3 adds 3
                    // fired crewmen.
                    CrewFireRefund.Count -= amount;
                    CrewFireRefund.MoneyPerItem = ship.Rules.Crew.RefundPerCrewman;
                }
            }
        }


        /// <summary>
        /// Blueprint changes are refunded at full Cost instead of SaleRefund, and they add no
        /// repairs and no crew.
        /// </summary>
        public void AddBlueprintShipUpdateInfo(ShipUpdateInfo sui)
        {
            // Add deconstruction costs
            foreach (BlueprintDoor doorBP in sui.BlueprintDoorsToRemove)
                AddDeconstructionRefund(doorBP.Rules.Name, doorBP.Rules.Cost);
            foreach (BlueprintPart partBP in sui.BlueprintPartsToRemove)
                AddDeconstructionRefund(partBP.Rules.Name, partBP.Rules.Cost);

            // Add construction costs
            foreach (var partBP in sui.BlueprintPartsToAdd)
                AddConstructionCost(partBP.Rules.Name, partBP.Rules.Cost);
            foreach (var doorBP in sui.BlueprintDoorsToAdd)
                AddConstructionCost(doorBP.Rules.Name, doorBP.Rules.Cost);
        }


        /// <summary>
        /// One builder is reused per thread so that each thread formats into its own buffer.
        /// </summary>
        [ThreadStatic]
        static StringBuilder s_stringBuilder;
        /// <summary>
        /// Each section is written only when it has content.
        /// </summary>
        public override string ToString()
        {
            var sb = s_stringBuilder;
            if (sb == null)
                s_stringBuilder = sb = new StringBuilder();


            // Add total repairs
            if (TotalRepairsCost > 0)
            {
                sb.Append(string.Format("Minor Repairs: {0}\n\n",
                    TotalRepairsCost.ToXmlCostString()));
            }


            // Add expenses
            if (ConstructionCosts.Count > 0)
            {
                sb.Append("<u>Construction Expenses:</u>\n");
                foreach (var partAmount in ConstructionCosts)
                {
                    var partName = partAmount.Key;
                    var details = partAmount.Value;
                    sb.Append(string.Format("  {0}x <b>{1}</b> @ {2} = <green>{3}</green>\n",
                        details.Count, partName, details.MoneyPerItem.ToMoneyString(), details.TotalMoney.ToMoneyString()));
                }
                sb.AppendLine();
            }

            if (DeconstructionRefunds.Count > 0)
            {
                sb.Append("<u>Deconstruction Refunds:</u>\n");
                foreach (var partAmount in DeconstructionRefunds)
                {
                    var partName = partAmount.Key;
                    var details = partAmount.Value;
                    sb.Append(string.Format("  {0}x <b>{1}</b> @ {2} = <cyan>{3}</cyan>\n",
                        details.Count, partName, details.MoneyPerItem.ToMoneyString(), details.TotalMoney.ToMoneyString()));
                }
                sb.AppendLine();
            }

            if (CrewHireCost.Count > 0)
            {
                sb.Append(string.Format("Hire {0}x <b>Crew</b> @ {1} = <green>{2}</green>\n\n",
                    CrewHireCost.Count, CrewHireCost.MoneyPerItem.ToMoneyString(), CrewHireCost.TotalMoney.ToMoneyString()));
            }

            if (CrewFireRefund.Count > 0)
            {
                sb.Append(string.Format("Fire {0}x <b>Crew</b> @ {1} = <cyan>{2} REFUND</cyan>\n\n",
                    CrewFireRefund.Count, CrewFireRefund.MoneyPerItem.ToMoneyString(), CrewFireRefund.TotalMoney.ToMoneyString()));
            }

            int costs = CostsSubtotal;
            int refunds = RefundsSubtotal;
            int total = TotalCostOrRefund;
            // The two subtotals are shown only when the bill has both costs and refunds.
            if ((costs > 0) && (refunds > 0))
            {
                sb.Append(string.Format("Expenses Subtotal: <green>{0}</green>\n", costs.ToMoneyString()));
                sb.Append(string.Format("Refunds Subtotal: <cyan>{0}</cyan>\n\n", refunds.ToMoneyString()));
            }
            // The sign of the total picks the label, and a negative total is negated so the refund
            // reads as a positive amount.
            if (total >= 0)
                sb.Append(string.Format("<b>TOTAL COST: <green>{0}</green></b>", total.ToMoneyString()));
            else
                sb.Append(string.Format("<b>TOTAL REFUND: <cyan>{0}</cyan></b>", (-total).ToMoneyString()));


            // Return the string and clear the string builder
            var str = sb.ToString();
            // The builder is cleared so that the next call on this thread starts empty.
            sb.Clear();
            return str;
        }


        /// <summary>
        /// The bill comes back empty, either because it is new or because Destroy cleared it before
        /// recycling.
        /// </summary>
        public static BillOfSale Alloc()
        {
            var billOfSale = ObjectPool<BillOfSale>.Alloc();
            return billOfSale;
        }


        /// <summary>
        /// Clearing first sends every line item back to its pool before the bill itself is
        /// recycled.
        /// </summary>
        protected override void Destroy()
        {
            Clear();
            ObjectPool<BillOfSale>.Recycle(this);
        }
    }
}
