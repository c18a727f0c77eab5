/*
 * Builds a pairing list between two coordinate lists, with one row for each pair or leftover item,
 * each row holding a from side, a to side and an optional name. MatchIndex walks both arrays in
 * order with a single cursor into the to array. It pairs used items with used items and unused
 * items with unused items, and gives used pairs sequential zero-padded names. MatchId pairs each
 * used from item with a still-free used to item that has the same Id, and names that row with the
 * Id. Both methods append the remaining to items at the end with an empty from side.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GTransGUI.ViewModel
{
    public class CoordinateMatching
    {
        public static MatchedCoordinate[] MatchIndex(InputCoordinate[] fromCoordinates, InputCoordinate[] toCoordinates)
        {
            List<MatchedCoordinate> matchingIndex = new List<MatchedCoordinate>();
            // Pad width is the digit count of the shorter array. A shorter length of 250 gives
            // Log10 2.39, floor 2, plus 1, so "D3" and names like Index001. Each named pair
            // consumes one item from each array, so the count never exceeds that length and the
            // width is enough.
            int nCoordinates = (int)Math.Floor(Math.Log10(Math.Min(fromCoordinates.Length, toCoordinates.Length)) + 1);
            string mString = "D" + nCoordinates.ToString();

            int iTo = 0;
            // Counts only used-with-used pairs, so unused rows and leftovers take no number.
            int nextValidId = 1;
            for (int i = 0; i < fromCoordinates.Length; i++)
            {
                var fromItem = fromCoordinates[i];
                InputCoordinate toItem = null;

                if (fromItem.Used)
                {
                    /// Available toItem?
                    toItem = (iTo < toCoordinates.Length) ? toCoordinates[iTo] : null;
                    if ((toItem != null) && (toItem.Used))
                    {
                        /// Match coordinates
                        matchingIndex.Add(new MatchedCoordinate { FromCoordinate = fromItem, ToCoordinate = toItem, Name = "Index" + nextValidId.ToString(mString) });
                        iTo++;
                        nextValidId++;
                        continue;
                    }
                    else
                    {
                        /// Add "unmatched" toItems
                        if (toItem != null) do
                            {
                                matchingIndex.Add(new MatchedCoordinate { FromCoordinate = null, ToCoordinate = toItem });
                                iTo++;
                                toItem = (iTo < toCoordinates.Length) ? toCoordinates[iTo] : null;
                            } while ((toItem != null) && !toItem.Used);

                        // If the scan reached the array end, the used from item is emitted alone
                        // and the cursor stays past the end, so every later from item is also
                        // emitted without a partner.
                        if ((toItem != null) && (toItem.Used))
                        {
                            /// Match coordinates and proceed
                            matchingIndex.Add(new MatchedCoordinate { FromCoordinate = fromItem, ToCoordinate = toItem, Name = "Index" + nextValidId.ToString(mString) });
                            iTo++;
                            nextValidId++;
                            continue;
                        }
                        else
                        {
                            /// Add fromItem and toItem missing
                            matchingIndex.Add(new MatchedCoordinate { FromCoordinate = fromItem, ToCoordinate = null });
                        }
                    }
                }
                else
                {
                    // An unused from item takes the unused to item at the cursor. If the cursor
                    // points at a used to item or past the end, the from item is emitted alone and
                    // the cursor does not move, which keeps that used to item for the next used
                    // from item.
                    toItem = (iTo < toCoordinates.Length) ? toCoordinates[iTo] : null;
                    if ((toItem == null) || (toItem.Used)) matchingIndex.Add(new MatchedCoordinate { FromCoordinate = fromItem, ToCoordinate = null });
                    if ((toItem != null) && (!toItem.Used))
                    {
                        matchingIndex.Add(new MatchedCoordinate { FromCoordinate = fromItem, ToCoordinate = toItem });
                        iTo++;
                    }
                }
            }

            /// Last toItems
            for (; iTo < toCoordinates.Length; iTo++)
            {
                var toItem = toCoordinates[iTo];
                matchingIndex.Add(new MatchedCoordinate { FromCoordinate = null, ToCoordinate = toItem });
            }
            return matchingIndex.ToArray();
        }

        public static MatchedCoordinate[] MatchId(InputCoordinate[] fromCoordinates, InputCoordinate[] toCoordinates)
        {
            List<MatchedCoordinate> matchingId = new List<MatchedCoordinate>();
            // Holds the to items not yet paired. Each one is removed when taken, so a to item
            // joins at most one pair even when several from items share an Id.
            HashSet<InputCoordinate> freeToChoices = new HashSet<InputCoordinate>(toCoordinates);

            for (int i = 0; i < fromCoordinates.Length; i++)
            {
                var fromItem = fromCoordinates[i];
                InputCoordinate toItem = null;
                string id = null;

                if (fromItem.Used)
                {
                    /// Available toItem with same Id?
                    var freeToOptions = from item in freeToChoices
                                    where item.Used && item.Id == fromItem.Id
                                    select item;
                    
                    // When several free to items share the Id, First takes whichever one the
                    // HashSet enumerates first, which is not tied to their array order.
                    if (freeToOptions.Any())
                    {
                        toItem = freeToOptions.First();
                        freeToChoices.Remove(toItem);
                        id = toItem.Id;
                    }
                }
                // Every from item gets exactly one row. Unused from items, and used ones without a
                // same-Id partner, get no to item and a null Name.
                matchingId.Add(new MatchedCoordinate { FromCoordinate = fromItem, ToCoordinate = toItem, Name = id });
            }

            /// Last toItems
            foreach (var free in freeToChoices)
            {
                // Leftovers include unused to items and used ones whose Id matched nothing, in
                // HashSet enumeration order.
                matchingId.Add(new MatchedCoordinate { FromCoordinate = null, ToCoordinate = free });
            }

            return matchingId.ToArray();
        }

    }
}
