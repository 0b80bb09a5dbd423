/*
 * Builds point and figure charts as BoxCollection lists of PfBox entries from matching price and
 * date arrays. There are four static variants: closes or highs/lows, each with either a fixed
 * caller-given box size or levels from PointFigureMath's BoxSize, ProjectPrice and CountBoxesTo.
 * Each variant checks that the arrays have equal length, seeds a level from the first value, and
 * scans forward for the first bar that moves at least one box, drawing the first column plus a
 * month-marked starting box. A second loop then runs a two-state machine: None extends a rising X
 * column, Down extends a falling O column, and a move of reversalBoxNumber boxes against the
 * column starts the other kind. The first box drawn after a month change takes
 * PointFigureMath.MonthSymbol instead of X or O, and a second collection tracks the current column
 * for one-box reversals.
 */
using System;
using System.Drawing;
using EvneRen.Collections;

namespace EvneRen.Controls
{
    /// <summary>
    /// Generates a point and figure chart.
    /// </summary>
    public class PointAndFigureChart
    {
        /// <summary>
        /// Chart PointFigure by close.
        /// </summary>
        /// <param name="pCloseValue">Stock close value.</param>
        /// <param name="pDate">DateTime.</param>
        /// <param name="boxSize">Use for chart.</param>
        /// <param name="reversalBoxNumber">reversal box number</param>
        public static BoxCollection ChartPointFigureByClose(double[] pCloseValue, DateTime[] pDate, float boxSize, int reversalBoxNumber)
        {
            #region Define enums, arrays and variables

            //check if parameters are valid
            if (pDate.Length != pCloseValue.Length)
                throw new ApplicationException(ResourceStrings.a("ᒽᓑᓎᒉᓙᒬᓕᓘᓜᓎᒿᓊᓕᓞᓎᒉᓊᓗᓍᒉᓙᒭᓊᓝᓎᒉᓊᓛᓛᓊᓢᓜᒉᓖᓞᓜᓝᒉᓑᓊᓟᓎᒉᓝᓑᓎᒉᓜᓊᓖᓎᒉᓗᓞᓖᓋᓎᓛᒉᓘᓏᒉᓎᓕᓎᓖᓎᓗᓝᓜᒗ"));

            // Collects every box drawn, in drawing order, and is what the method returns; the
            // marker box and the X and O boxes of all columns end up here.
            BoxCollection BoxList = new BoxCollection();  //box collection for chart
            // Read only when reversalBoxNumber is 1 and cleared only when that check opens a new
            // column; because the check also matches on the current column number, boxes left from
            // earlier columns never trigger it.
            BoxCollection BoxListCheck = new BoxCollection();  //box collection for check, use for reversalBoxNumber = 1
            // Only None and Down last from one bar to the next; Up is set while a column's X boxes
            // are drawn and turned back into None right after.
            PfTrend ch = PfTrend.None;  //market trend (None/Up/Down)

            //boxTime is used to journalize the time of boxValue
            double currentBoxUpTopValue = PointFigureMath.FloorToMultiple(pCloseValue[0], boxSize);
            // Thresholds for the first move: with a starting level of 10 and boxSize 1, a close of
            // 11 or more starts an X column and a close of 9 or less starts an O column;
            // reversalBoxNumber plays no part until a column exists.
            double currentBoxUpPlus1 = currentBoxUpTopValue + 1 * boxSize;
            double currentBoxDownPlus1 = currentBoxUpTopValue - 1 * boxSize;
            // Index 0 only seeds the level and the month, so scanning starts at index 1; an empty
            // pCloseValue already throws IndexOutOfRangeException on the [0] access, and a single
            // value gives an empty result.
            int nextIndex = 0;
            int boxNumber = 0;
            // Column numbers start at 1 and only ever grow, by one per new column.
            int xColumn = 1;  //xColumn is used to journalize x position
            bool flagFirst = true;
            // Overwritten with the marker bar's month once the first column is drawn, so month
            // marking in the main loop compares against that bar, not the first one.
            int boxTime = pDate[0].Month;
            nextIndex++;

            #endregion

            #region first chart time

            // Stops at the first bar that is at least one box from the starting level in either
            // direction, draws that whole first column and breaks; if no bar qualifies, nothing is
            // drawn, the main loop starts past the end and an empty collection is returned.
            for (; nextIndex < pCloseValue.Length; nextIndex++)
            {
                // Math.Abs in the count below makes it a non-negative number of whole boxes
                // between the close and the starting level, whichever side the close is on.
                if (pCloseValue[nextIndex] >= currentBoxUpPlus1)
                {
                    //if up 
                    boxNumber = Convert.ToInt32(PointFigureMath.Truncate(Math.Abs((pCloseValue[nextIndex] - currentBoxUpTopValue) / boxSize)));

                    // Reached only on the first qualifying bar, since the loop exits right after;
                    // the marker sits on the starting level itself, carries the bar's month symbol
                    // instead of X and has Trend Up.
                    if (flagFirst)
                    {
                        PfBox bBegin = new PfBox();
                        bBegin.BoxValue = PointFigureMath.MonthSymbol(pDate[nextIndex]);
                        boxTime = pDate[nextIndex].Month;
                        bBegin.XColumn = xColumn;
                        bBegin.YBox = currentBoxUpTopValue;
                        bBegin.Trend = PfTrend.Up;
                        bBegin.XDateTime = pDate[nextIndex];
                        BoxList.Add(bBegin);
                        BoxListCheck.Add(bBegin);
                        flagFirst = false;
                    }

                    // Moves the level to the top of the new column: from 10 with boxSize 1 and a
                    // count of 3 it becomes 13.
                    currentBoxUpTopValue = currentBoxUpTopValue + boxNumber * boxSize;
                    ch = PfTrend.Up;

                    // Boxes are laid from the new top downward, so with top 13 and a count of 3
                    // the X boxes sit at 13, 12 and 11, directly above the marker at 10.
                    for (int i = 0; i < boxNumber; i++)
                    {
                        PfBox b = new PfBox();                        
                        b.BoxValue = 'X';
                        b.XColumn = xColumn;                        
                        b.YBox = currentBoxUpTopValue - i * boxSize;
                        b.Trend = ch;
                        b.XDateTime = pDate[nextIndex];
                        BoxList.Add(b);
                        BoxListCheck.Add(b);
                    }

                    // break skips the for-loop's own increment, so the index is advanced here to
                    // make the main loop begin at the bar after the one that drew the first
                    // column.
                    nextIndex++;
                    break;
                }
                else if (pCloseValue[nextIndex] <= currentBoxDownPlus1)
                {
                    //if down                         
                    boxNumber = Convert.ToInt32(PointFigureMath.Truncate(Math.Abs((pCloseValue[nextIndex] - currentBoxUpTopValue) / boxSize)));

                    // Same marker rule as for a rise, but with Trend Down; the marker stays on the
                    // starting level above the O boxes.
                    if (flagFirst)
                    {
                        PfBox bBeginO = new PfBox();
                        bBeginO.BoxValue = PointFigureMath.MonthSymbol(pDate[nextIndex]);
                        boxTime = pDate[nextIndex].Month;
                        bBeginO.XColumn = xColumn;
                        bBeginO.YBox = currentBoxUpTopValue;
                        bBeginO.Trend = PfTrend.Down;
                        bBeginO.XDateTime = pDate[nextIndex];
                        BoxList.Add(bBeginO);
                        BoxListCheck.Add(bBeginO);
                        flagFirst = false;
                    }

                    // The level drops to the bottom of the new column: from 10 with boxSize 1 and
                    // a count of 3 it becomes 7.
                    currentBoxUpTopValue = currentBoxUpTopValue - boxNumber * boxSize;
                    ch = PfTrend.Down;

                    // Boxes are laid from the new bottom upward, so with bottom 7 and a count of 3
                    // the O boxes sit at 7, 8 and 9, below the marker at 10.
                    for (int i = 0; i < boxNumber; i++)
                    {
                        PfBox b = new PfBox();
                        b.BoxValue = 'O';
                        b.XColumn = xColumn;
                        b.YBox = currentBoxUpTopValue + i * boxSize;
                        b.Trend = ch;
                        b.XDateTime = pDate[nextIndex];
                        BoxList.Add(b);
                        BoxListCheck.Add(b);
                    }

                    // Advanced before break for the same reason as in the rising case.
                    nextIndex++;
                    break;
                }
            }

            //set next boundary value
            if (ch == PfTrend.None)
            {
                //none          
                currentBoxUpPlus1 = currentBoxUpTopValue + 1 * boxSize;
                // Reached only when no bar moved a full box; these values are then never tested,
                // because the main loop has no bars left.
                currentBoxDownPlus1 = currentBoxUpTopValue - reversalBoxNumber * boxSize;
            }
            else if (ch == PfTrend.Down)
            {
                //down             
                currentBoxUpPlus1 = currentBoxUpTopValue + reversalBoxNumber * boxSize;
                // After a falling first column, one more box down extends it and reversalBoxNumber
                // boxes up reverse it: from bottom 7 with boxSize 1 and a reversal of 3 the
                // thresholds are 10 and 6.
                currentBoxDownPlus1 = currentBoxUpTopValue - 1 * boxSize;
            }
            else
            {
                // Up becomes None here, so the main loop treats a rising column through the None
                // branch. One box up extends the column, reversalBoxNumber boxes down reverse it.
                currentBoxUpPlus1 = currentBoxUpTopValue + 1 * boxSize;
                // With top 13, boxSize 1 and a reversal of 3, the thresholds become 14 and 10.
                currentBoxDownPlus1 = currentBoxUpTopValue - reversalBoxNumber * boxSize;
                ch = PfTrend.None;
            }

            #endregion

            #region others chart time

            // Each remaining bar is tested once against the thresholds left by the previous move;
            // a bar between both thresholds changes nothing.
            for (int i = nextIndex; i < pCloseValue.Length; i++)
            {
                // Compared with boxTime for each box drawn on this bar, so only the first box
                // drawn after a month change gets the month symbol.
                int purposeMonth = pDate[i].Month;

                // None here stands for an X column in progress, including a rising column handed
                // over by the first loop.
                if (ch == PfTrend.None)
                {
                    //none
                    #region none

                    if (pCloseValue[i] >= currentBoxUpPlus1)
                    {
                        //if up                         
                        boxNumber = Convert.ToInt32(PointFigureMath.Truncate(Math.Abs((pCloseValue[i] - currentBoxUpTopValue) / boxSize)));                                               
                        // Extends the column by whole boxes and moves both thresholds with the new
                        // top: from 13 with boxSize 1 and a count of 2 the top becomes 15, the
                        // next rise needs 16 and a reversal of 3 needs 12.
                        currentBoxUpTopValue = currentBoxUpTopValue + boxNumber * boxSize;
                        currentBoxUpPlus1 = currentBoxUpTopValue + 1 * boxSize;
                        currentBoxDownPlus1 = currentBoxUpTopValue - reversalBoxNumber * boxSize;
                        for (int j = 0; j < boxNumber; j++)
                        {
                            PfBox b = new PfBox();

                            // Once boxTime is updated, the remaining boxes of this bar draw as
                            // plain X.
                            if (purposeMonth != boxTime)
                            {
                                //if the month changes, mark the box with the month symbol
                                boxTime = purposeMonth;
                                b.BoxValue = PointFigureMath.MonthSymbol(pDate[i]);
                            }
                            else
                            {
                                b.BoxValue = 'X';
                            }

                            b.XDateTime = pDate[i];
                            b.XColumn = xColumn;
                            b.YBox = currentBoxUpTopValue - j * boxSize;
                            // Extension boxes drawn in the None state are stored with Trend None,
                            // while X boxes of the first column and of reversals carry Trend Up.
                            b.Trend = ch;
                            BoxList.Add(b);
                            BoxListCheck.Add(b);
                        }
                    }
                    else if (pCloseValue[i] <= currentBoxDownPlus1)
                    {
                        //if down                         
                        boxNumber = Convert.ToInt32(PointFigureMath.Truncate(Math.Abs((pCloseValue[i] - currentBoxUpTopValue) / boxSize)));             
                        // A reversal down moves the level to the bottom of the new O column and
                        // switches the thresholds to the falling rules: from top 15 with boxSize 1
                        // and a count of 3 the level becomes 12, the next fall needs 11 and, with
                        // reversal 3, a rise needs 15.
                        currentBoxUpTopValue = currentBoxUpTopValue - boxNumber * boxSize;
                        currentBoxDownPlus1 = currentBoxUpTopValue - 1 * boxSize;
                        currentBoxUpPlus1 = currentBoxUpTopValue + reversalBoxNumber * boxSize;
                        ch = PfTrend.Down;   

                        // With a one-box reversal the new O boxes may share rows with the X column
                        // just drawn, so the column advances only when such a shared row is found;
                        // any larger reversal always opens the next column.
                        if (reversalBoxNumber == 1)
                        {
                            if (boxNumber >= 1)
                            {
                                //check if any O same as new X in the same row                                
                                bool newColumn = false;
                                // Compares each box of the current column with each row the new O
                                // boxes will take, from the new bottom upward; the first match
                                // advances the column, clears the check collection and ends both
                                // loops.
                                foreach (PfBox b in BoxListCheck)
                                {
                                    for (int j = 0; j < boxNumber; j++)
                                    {
                                        double boxYCheck = 0.0;
                                        boxYCheck = currentBoxUpTopValue + j * boxSize;
                                        // Rows are doubles built from multiples of boxSize, so
                                        // they are matched within 1e-07 rather than by equality.
                                        // Example: X boxes at 11, 12 and 13 with top 13 and
                                        // reversal 1; a close of 12 gives a count of 1 and a
                                        // bottom of 12, row 12 matches, and the O goes into the
                                        // next column.
                                        if (b.XColumn == xColumn && Math.Abs(b.YBox - boxYCheck) < 1e-07)
                                        {
                                            xColumn++;
                                            // After clearing, only boxes drawn into the new column
                                            // are checked by later one-box reversals.
                                            BoxListCheck.Clear();
                                            newColumn = true;
                                            break;
                                        }
                                    }

                                    if (newColumn)
                                        break;
                                }
                            }
                        }
                        else
                        {
                            xColumn++;
                        }

                        // O boxes fill the same rows the check tested, from the new bottom upward,
                        // and go into both collections so a later one-box reversal can test them.
                        for (int j = 0; j < boxNumber; j++)
                        {
                            PfBox b = new PfBox();

                            if (purposeMonth != boxTime)
                            {
                                //if the month changes, mark the box with the month symbol
                                boxTime = purposeMonth;
                                b.BoxValue = PointFigureMath.MonthSymbol(pDate[i]);
                            }
                            else
                            {
                                b.BoxValue = 'O';
                            }

                            b.XDateTime = pDate[i];
                            b.XColumn = xColumn;
                            b.YBox = currentBoxUpTopValue + j * boxSize;
                            b.Trend = ch;
                            BoxList.Add(b);
                            BoxListCheck.Add(b);
                        }
                    }
                    #endregion
                }
                else if (ch == PfTrend.Down)
                {
                    //down
                    #region down    

                    if (pCloseValue[i] <= currentBoxDownPlus1)
                    {
                        //if down                         
                        boxNumber = Convert.ToInt32(PointFigureMath.Truncate(Math.Abs((pCloseValue[i] - currentBoxUpTopValue) / boxSize)));      
                        // Extends the O column downward: from bottom 12 with boxSize 1 and a count
                        // of 2 the bottom becomes 10, the next fall needs 9 and a reversal of 3
                        // needs 13.
                        currentBoxUpTopValue = currentBoxUpTopValue - boxNumber * boxSize;
                        currentBoxUpPlus1 = currentBoxUpTopValue + reversalBoxNumber * boxSize;
                        currentBoxDownPlus1 = currentBoxUpTopValue - 1 * boxSize;
                        for (int j = 0; j < boxNumber; j++)
                        {
                            PfBox b = new PfBox();

                            if (purposeMonth != boxTime)
                            {
                                //if the month changes, mark the box with the month symbol
                                boxTime = purposeMonth;
                                b.BoxValue = PointFigureMath.MonthSymbol(pDate[i]);
                            }
                            else
                            {
                                b.BoxValue = 'O';
                            }

                            b.XDateTime = pDate[i];
                            b.XColumn = xColumn;
                            // Laid from the new bottom upward: with bottom 10 and a count of 2 the
                            // O boxes sit at 10 and 11, under the earlier O at 12.
                            b.YBox = currentBoxUpTopValue + j * boxSize;
                            b.Trend = ch;
                            BoxList.Add(b);
                            BoxListCheck.Add(b);
                        }
                    }
                    else if (pCloseValue[i] >= currentBoxUpPlus1)
                    {
                        //if up                         
                        boxNumber = Convert.ToInt32(PointFigureMath.Truncate(Math.Abs((pCloseValue[i] - currentBoxUpTopValue) / boxSize)));     
                        // A reversal up moves the level to the top of the new X column and
                        // switches the thresholds to the rising rules before any box is drawn.
                        currentBoxUpTopValue = currentBoxUpTopValue + boxNumber * boxSize;
                        ch = PfTrend.Up;     
                        currentBoxUpPlus1 = currentBoxUpTopValue + 1 * boxSize;
                        currentBoxDownPlus1 = currentBoxUpTopValue - reversalBoxNumber * boxSize;

                        // Mirror of the one-box check for a reversal down, testing the rows the
                        // new X boxes will take.
                        if (reversalBoxNumber == 1)
                        {
                            if (boxNumber >= 1)
                            {
                                //check if any X same as new O in the same row
                                bool newColumn = false;
                                foreach (PfBox b in BoxListCheck)
                                {
                                    for (int j = 0; j < boxNumber; j++)
                                    {
                                        double boxYCheck = 0.0;
                                        // Row j is the new top minus j boxes, the same place the X
                                        // boxes are put below.
                                        boxYCheck = currentBoxUpTopValue - j * boxSize;
                                        if (b.XColumn == xColumn && Math.Abs(b.YBox - boxYCheck) < 1e-07)
                                        {
                                            xColumn++;
                                            BoxListCheck.Clear();
                                            newColumn = true;
                                            break;
                                        }
                                    }

                                    if (newColumn)
                                        break;
                                }
                            }
                        }
                        else
                        {
                            xColumn++;
                        }

                        // These X boxes carry Trend Up because ch is still Up while they are
                        // drawn.
                        for (int j = 0; j < boxNumber; j++)
                        {
                            PfBox b = new PfBox();

                            if (purposeMonth != boxTime)
                            {
                                //if the month changes, mark the box with the month symbol
                                boxTime = purposeMonth;
                                b.BoxValue = PointFigureMath.MonthSymbol(pDate[i]);
                            }
                            else
                            {
                                b.BoxValue = 'X';
                            }

                            b.XDateTime = pDate[i];
                            b.XColumn = xColumn;
                            b.YBox = currentBoxUpTopValue - j * boxSize;
                            b.Trend = ch;
                            BoxList.Add(b);
                            BoxListCheck.Add(b);
                        }

                        // Going back to None makes the next bar follow the rising-column rules
                        // with the thresholds already set above.
                        ch = PfTrend.None;
                    }

                    #endregion
                }
            }
            #endregion

            // Boxes are in drawing order: a rising bar's boxes are stored top-down and a falling
            // bar's bottom-up, so callers should not expect rows sorted within a column.
            return BoxList;
        }
        /// <summary>
        /// ChartPointFigureByCloseAndCalssicScale.
        /// </summary>
        /// <param name="pCloseValue">close value.</param>
        /// <param name="pDate">DateTime.</param>
        /// <param name="reversalBoxNumber">reversal box number.</param>
        public static BoxCollection ChartPointFigureByCloseAndCalssicScale(double[] pCloseValue, DateTime[] pDate, int reversalBoxNumber)
        {
            #region Define enums, arrays and variables

            //check if parameters are valid
            if (pDate.Length != pCloseValue.Length)
                throw new ApplicationException(ResourceStrings.a("ᒽᓑᓎᒉᓙᒬᓕᓘᓜᓎᒿᓊᓕᓞᓎᒉᓊᓗᓍᒉᓙᒭᓊᓝᓎᒉᓊᓛᓛᓊᓢᓜᒉᓖᓞᓜᓝᒉᓑᓊᓟᓎᒉᓝᓑᓎᒉᓜᓊᓖᓎᒉᓗᓞᓖᓋᓎᓛᒉᓘᓏᒉᓎᓕᓎᓖᓎᓗᓝᓜᒗ"));

            // Same roles as in the fixed-size close chart: the collection that is returned, and
            // the current-column collection read by the one-box reversal check.
            BoxCollection listBoxCollection = new BoxCollection();  //box collection for chart
            BoxCollection listBoxCheck = new BoxCollection();  //box collection for check, use for reversalBoxNumber = 1
            PfTrend ch = PfTrend.None;  //market trend (None/Up/Down)

            //boxTime is used to journalize the time of boxValue
            double boxValue = PointFigureMath.BoxSize(pCloseValue[0]);
            // The starting floor is the first close aligned to the box size
            // PointFigureMath.BoxSize gives for it; later levels are produced only by ProjectPrice
            // and counts only by CountBoxesTo, not by multiplying a box size.
            double boxFloor = PointFigureMath.FloorToMultiple(pCloseValue[0], boxValue);
            // First-move thresholds are one projected box above and one below the floor;
            // reversalBoxNumber is not used until a column exists.
            double upPlus1 = PointFigureMath.ProjectPrice(boxFloor, 1, PfTrend.Up);
            double downPlus1 = PointFigureMath.ProjectPrice(boxFloor, 1, PfTrend.Down);
            int boxNumber = 0;
            // 1-based column counter, raised by one for each new column.
            int boxXNumber = 1;
            bool flagFirst = true;
            // Replaced by the marker bar's month once the first column is drawn.
            int boxTime = pDate[0].Month;
            int nextIndex = 0;
            nextIndex++;

            #endregion

            #region first chart time

            // Stops at the first close reaching either projected threshold and draws the first
            // column; if none does, the result is empty.
            for (; nextIndex < pCloseValue.Length; nextIndex++)
            {
                if (pCloseValue[nextIndex] >= upPlus1)
                {
                    //if up                    
                    boxNumber = PointFigureMath.CountBoxesTo(boxFloor, pCloseValue[nextIndex]);

                    // Runs only for the first qualifying bar; the marker sits on the starting
                    // floor with the month symbol and Trend Up.
                    if (flagFirst)
                    {
                        PfBox bBegin = new PfBox();
                        bBegin.BoxValue = PointFigureMath.MonthSymbol(pDate[nextIndex]);
                        boxTime = pDate[nextIndex].Month;
                        bBegin.XColumn = boxXNumber;
                        bBegin.YBox = boxFloor;
                        bBegin.Trend = PfTrend.Up;
                        bBegin.XDateTime = pDate[nextIndex];
                        listBoxCollection.Add(bBegin);
                        listBoxCheck.Add(bBegin);

                        flagFirst = false;
                    }

                    ch = PfTrend.Up;
                    // The floor moves to the top of the new column before the X boxes are drawn,
                    // so they are projected down from it.
                    boxFloor = PointFigureMath.ProjectPrice(boxFloor, boxNumber, ch);

                    for (int i = 0; i < boxNumber; i++)
                    {
                        PfBox b = new PfBox();
                        b.BoxValue = 'X';
                        b.XColumn = boxXNumber;
                        // Offsets 0 to count-1 projected down from the new top; with a count of 3
                        // these are offsets 0, 1 and 2.
                        b.YBox = PointFigureMath.ProjectPrice(boxFloor, i, PfTrend.Down);
                        b.Trend = ch;
                        b.XDateTime = pDate[nextIndex];
                        listBoxCollection.Add(b);
                        listBoxCheck.Add(b);
                    }

                    // Advanced before break so the main loop begins at the next bar.
                    nextIndex++;
                    break;
                }
                else if (pCloseValue[nextIndex] <= downPlus1)
                {
                    //if down                         
                    boxValue = PointFigureMath.BoxSize(downPlus1);
                    // Counted from the floor before it moves; the floor is lowered only after the
                    // O boxes are drawn.
                    boxNumber = PointFigureMath.CountBoxesTo(boxFloor, pCloseValue[nextIndex]);                   

                    // Marker on the starting floor, with Trend Down.
                    if (flagFirst)
                    {
                        PfBox bBeginO = new PfBox();
                        bBeginO.BoxValue = PointFigureMath.MonthSymbol(pDate[nextIndex]);
                        boxTime = pDate[nextIndex].Month;
                        bBeginO.XColumn = boxXNumber;
                        bBeginO.YBox = boxFloor;
                        bBeginO.Trend = PfTrend.Down;
                        bBeginO.XDateTime = pDate[nextIndex];
                        listBoxCollection.Add(bBeginO);
                        listBoxCheck.Add(bBeginO);

                        flagFirst = false;
                    }

                    ch = PfTrend.Down;

                    // Offsets start at 1 because the starting floor holds the marker box; with a
                    // count of 3, offsets 1, 2 and 3 below the floor are used.
                    for (int i = 1; i <= boxNumber; i++)
                    {
                        PfBox b = new PfBox();
                        b.BoxValue = 'O';
                        b.XColumn = boxXNumber;
                        b.YBox = PointFigureMath.ProjectPrice(boxFloor, i, ch);
                        b.Trend = ch;
                        b.XDateTime = pDate[nextIndex];
                        listBoxCollection.Add(b);
                        listBoxCheck.Add(b);
                    }

                    // Only now does the floor move to the bottom of the new column, ready for the
                    // thresholds below.
                    boxFloor = PointFigureMath.ProjectPrice(boxFloor, boxNumber, ch);
                    nextIndex++;
                    break;
                }
            }

            //set next boundary value
            if (ch == PfTrend.None)
            {
                //none              
                upPlus1 = PointFigureMath.ProjectPrice(boxFloor, 1, PfTrend.Up);
                // Reached only when no close crossed a threshold; the main loop then has no bars
                // left.
                downPlus1 = PointFigureMath.ProjectPrice(boxFloor, reversalBoxNumber, PfTrend.Down);
            }
            else if (ch == PfTrend.Down)
            {
                //down                
                upPlus1 = PointFigureMath.ProjectPrice(boxFloor, reversalBoxNumber, PfTrend.Up);
                // After a falling first column, one projected box lower extends it and
                // reversalBoxNumber projected boxes higher reverse it.
                downPlus1 = PointFigureMath.ProjectPrice(boxFloor, 1, PfTrend.Down);
            }
            else
            {
                upPlus1 = PointFigureMath.ProjectPrice(boxFloor, 1, PfTrend.Up);
                downPlus1 = PointFigureMath.ProjectPrice(boxFloor, reversalBoxNumber, PfTrend.Down);
                // A rising first column is carried on under the None state, as in the fixed-size
                // variant.
                ch = PfTrend.None;

            }

            #endregion

            #region others chart time

            // Each later close is tested once against thresholds projected from the current floor
            // by the previous move.
            for (int i = nextIndex; i < pCloseValue.Length; i++)
            {
                int purposeMonth = pDate[i].Month;

                // None stands for a rising X column in progress.
                if (ch == PfTrend.None)
                {
                    //none
                    #region none

                    if (pCloseValue[i] >= upPlus1)
                    {
                        //if up                         
                        boxNumber = PointFigureMath.CountBoxesTo(boxFloor, pCloseValue[i]);

                        // Boxes are projected up from the floor as it was before this bar,
                        // starting at offset 1 rather than 0; the floor is moved only after the
                        // loop.
                        for (int j = 1; j <= boxNumber; j++)
                        {
                            PfBox b = new PfBox();

                            if (purposeMonth != boxTime)
                            {
                                //if the month changes, mark the box with the month symbol
                                boxTime = purposeMonth;
                                b.BoxValue = PointFigureMath.MonthSymbol(pDate[i]);
                            }
                            else
                            {
                                b.BoxValue = 'X';
                            }

                            b.XDateTime = pDate[i];
                            b.XColumn = boxXNumber;
                            b.YBox = PointFigureMath.ProjectPrice(boxFloor, j, PfTrend.Up);
                            b.Trend = ch;
                            listBoxCollection.Add(b);
                            listBoxCheck.Add(b);
                        }

                        // The new top is count projected boxes above the old one, and thresholds
                        // are projected from it: one box up to extend, reversalBoxNumber boxes
                        // down to reverse.
                        boxFloor = PointFigureMath.ProjectPrice(boxFloor, boxNumber, PfTrend.Up);
                        upPlus1 = PointFigureMath.ProjectPrice(boxFloor, 1, PfTrend.Up);
                        downPlus1 = PointFigureMath.ProjectPrice(boxFloor, reversalBoxNumber, PfTrend.Down);
                    }
                    else if (pCloseValue[i] <= downPlus1)
                    {
                        //if down                                      
                        boxNumber = PointFigureMath.CountBoxesTo(boxFloor, pCloseValue[i]);
                        // ch switches before the overlap check so the rows it tests are projected
                        // in the Down direction.
                        ch = PfTrend.Down;

                        // With a one-box reversal the O boxes go into the next column only if one
                        // of their rows is already used in the current column; larger reversals
                        // always take the next column.
                        if (reversalBoxNumber == 1)
                        {
                            if (boxNumber >= 1)
                            {
                                //check if any O same as new X in the same row
                                bool newColumn = false;
                                foreach (PfBox b in listBoxCheck)
                                {
                                    for (int j = 1; j <= boxNumber; j++)
                                    {
                                        double boxYCheck = 0.0;
                                        // Row j is j projected boxes below the floor that has not
                                        // moved yet, the same rows the O boxes below take.
                                        boxYCheck = PointFigureMath.ProjectPrice(boxFloor, j, ch);
                                        if (b.XColumn == boxXNumber && Math.Abs(b.YBox - boxYCheck) < 1e-07)
                                        {
                                            boxXNumber++;
                                            listBoxCheck.Clear();
                                            newColumn = true;
                                            break;
                                        }
                                    }

                                    if (newColumn)
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // Any reversal of more than one box opens the next column.
                            boxXNumber++;
                        }

                        // O boxes take offsets 1 to count below the old top; the floor drops by
                        // count boxes only afterwards.
                        for (int j = 1; j <= boxNumber; j++)
                        {
                            PfBox b = new PfBox();

                            if (purposeMonth != boxTime)
                            {
                                //if the month changes, mark the box with the month symbol
                                boxTime = purposeMonth;
                                b.BoxValue = PointFigureMath.MonthSymbol(pDate[i]);
                            }
                            else
                            {
                                b.BoxValue = 'O';
                            }

                            b.XDateTime = pDate[i];
                            b.XColumn = boxXNumber;
                            b.YBox = PointFigureMath.ProjectPrice(boxFloor, j, ch);
                            b.Trend = ch;
                            listBoxCollection.Add(b);
                            listBoxCheck.Add(b);
                        }

                        // The floor becomes the bottom of the new O column and thresholds switch
                        // to the falling rules: one box lower to extend, reversalBoxNumber boxes
                        // higher to reverse.
                        boxFloor = PointFigureMath.ProjectPrice(boxFloor, boxNumber, ch);
                        upPlus1 = PointFigureMath.ProjectPrice(boxFloor, reversalBoxNumber, PfTrend.Up);
                        downPlus1 = PointFigureMath.ProjectPrice(boxFloor, 1, PfTrend.Down);
                    }
                    #endregion
                }
                else if (ch == PfTrend.Down)
                {
                    //down
                    #region down

                    if (pCloseValue[i] <= downPlus1)
                    {
                        //if down                        
                        boxNumber = PointFigureMath.CountBoxesTo(boxFloor, pCloseValue[i]);

                        // Extension boxes are projected down from the old bottom starting at
                        // offset 1, and the floor is lowered after the loop.
                        for (int j = 1; j <= boxNumber; j++)
                        {
                            PfBox b = new PfBox();

                            if (purposeMonth != boxTime)
                            {
                                //if the month changes, mark the box with the month symbol
                                boxTime = purposeMonth;
                                b.BoxValue = PointFigureMath.MonthSymbol(pDate[i]);
                            }
                            else
                            {
                                b.BoxValue = 'O';
                            }

                            b.XDateTime = pDate[i];
                            b.XColumn = boxXNumber;
                            b.YBox = PointFigureMath.ProjectPrice(boxFloor, j, ch);
                            b.Trend = ch;
                            listBoxCollection.Add(b);
                            listBoxCheck.Add(b);
                        }

                        // Lowered by count projected boxes after drawing, then both thresholds are
                        // reprojected from it.
                        boxFloor = PointFigureMath.ProjectPrice(boxFloor, boxNumber, ch);
                        upPlus1 = PointFigureMath.ProjectPrice(boxFloor, reversalBoxNumber, PfTrend.Up);
                        downPlus1 = PointFigureMath.ProjectPrice(boxFloor, 1, PfTrend.Down);
                    }
                    else if (pCloseValue[i] >= upPlus1)
                    {
                        //if up
                       
                        boxNumber = PointFigureMath.CountBoxesTo(boxFloor, pCloseValue[i]);
                        // Unlike the other branches of this method, the floor moves to the new top
                        // before the overlap check and before drawing, so rows are projected down
                        // from it with offsets 0 to count-1.
                        ch = PfTrend.Up;
                        boxFloor = PointFigureMath.ProjectPrice(boxFloor, boxNumber, ch);
                        upPlus1 = PointFigureMath.ProjectPrice(boxFloor, 1, PfTrend.Up);
                        downPlus1 = PointFigureMath.ProjectPrice(boxFloor, reversalBoxNumber, PfTrend.Down);

                        if (reversalBoxNumber == 1)
                        {
                            if (boxNumber >= 1)
                            {
                                bool newColumn = false;
                                foreach (PfBox b in listBoxCheck)
                                {
                                    for (int j = 0; j < boxNumber; j++)
                                    {
                                        double boxYCheck = 0.0;
                                        // The same rows the X boxes drawn below will take.
                                        boxYCheck = PointFigureMath.ProjectPrice(boxFloor, j, PfTrend.Down); ;
                                        if (b.XColumn == boxXNumber && Math.Abs(b.YBox - boxYCheck) < 1e-07)
                                        {
                                            boxXNumber++;
                                            listBoxCheck.Clear();
                                            newColumn = true;
                                            break;
                                        }
                                    }

                                    if (newColumn)
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // Reversals larger than one box always take the next column.
                            boxXNumber++;
                        }

                        // X boxes of a reversal carry Trend Up, since ch is reset to None only
                        // after they are drawn.
                        for (int j = 0; j < boxNumber; j++)
                        {
                            PfBox b = new PfBox();

                            if (purposeMonth != boxTime)
                            {
                                //if the month changes, mark the box with the month symbol
                                boxTime = purposeMonth;
                                b.BoxValue = PointFigureMath.MonthSymbol(pDate[i]);
                            }
                            else
                            {
                                b.BoxValue = 'X';
                            }

                            b.XDateTime = pDate[i];
                            b.XColumn = boxXNumber;
                            b.YBox = PointFigureMath.ProjectPrice(boxFloor, j, PfTrend.Down);
                            b.Trend = ch;
                            listBoxCollection.Add(b);
                            listBoxCheck.Add(b);
                        }

                        // Back to None so the next close uses the rising-column rules and the
                        // thresholds just projected.
                        ch = PfTrend.None;
                    }

                    #endregion
                }
            }
            #endregion

            // Returned in drawing order, which is not sorted by row within a column.
            return listBoxCollection;
        }
        /// <summary>
        /// Chart PointFigure by Hi Low.
        /// </summary>
        /// <param name="pHiValue">Stock Hi value.</param>
        /// <param name="pLowValue">Stock Low value.</param>
        /// <param name="pDate">DateTime.</param>
        /// <param name="boxSize">Box Size use for chart.</param>
        /// <param name="reversalBoxNumber">reversal box number</param>
        public static BoxCollection ChartPointFigureByHiLow(double[] pHiValue, double[] pLowValue, DateTime[] pDate, float boxSize, int reversalBoxNumber)
        {
            #region Define enums, arrays and variables

            //check if parameters are valid
            if (pDate.Length != pHiValue.Length || pDate.Length != pLowValue.Length)
                throw new ApplicationException(ResourceStrings.a("ᒽᓑᓎᒉᓙᒬᓕᓘᓜᓎᒿᓊᓕᓞᓎᒉᓊᓗᓍᒉᓙᒭᓊᓝᓎᒉᓊᓛᓛᓊᓢᓜᒉᓖᓞᓜᓝᒉᓑᓊᓟᓎᒉᓝᓑᓎᒉᓜᓊᓖᓎᒉᓗᓞᓖᓋᓎᓛᒉᓘᓏᒉᓎᓕᓎᓖᓎᓗᓝᓜᒗ"));

            // Same two collections as in the close-based charts, here fed by highs for rises and
            // lows for falls.
            BoxCollection listBoxCollection = new BoxCollection();  //box collection for chart
            BoxCollection listBoxCheck = new BoxCollection();  //box collection for check, use for reversalBoxNumber = 1
            PfTrend ch = PfTrend.None;  //market trend (None/Up/Down)

            //boxTime is used to journalize the time of boxValue
            double currentBoxUpTopValue = PointFigureMath.FloorToMultiple(pHiValue[0], boxSize);
            // The level is seeded from the first high, and both highs and lows are measured
            // against it: with a level of 10 and boxSize 1, a high of 11 or a low of 9 starts the
            // first column.
            double currentBoxUpPlus1 = currentBoxUpTopValue + 1 * boxSize;
            double currentBoxDownPlus1 = currentBoxUpTopValue - 1 * boxSize;
            int nextIndex = 0;
            int boxNumber = 0;
            int xColumn = 1;  //xColumn is used to journalize x position
            bool flagFirst = true;
            // The [0] accesses throw IndexOutOfRangeException on empty arrays; the length check
            // above already made all three arrays equal in length.
            int boxTime = pDate[0].Month;
            nextIndex++;

            #endregion

            #region first chart time

            // Bounded by pHiValue alone, which the length check makes equal to pLowValue and
            // pDate.
            for (; nextIndex < pHiValue.Length; nextIndex++)
            {
                // The high is tested first, so a bar whose high makes a one-box rise starts an X
                // column even if its low would also start an O column.
                if (pHiValue[nextIndex] >= currentBoxUpPlus1)
                {
                    //if up 
                    boxNumber = Convert.ToInt32(PointFigureMath.Truncate(Math.Abs((pHiValue[nextIndex] - currentBoxUpTopValue) / boxSize)));

                    // Marker on the starting level with the bar's month symbol; reached only on
                    // the first qualifying bar.
                    if (flagFirst)
                    {
                        PfBox bBegin = new PfBox();
                        bBegin.BoxValue = PointFigureMath.MonthSymbol(pDate[nextIndex]);
                        boxTime = pDate[nextIndex].Month;
                        bBegin.XColumn = xColumn;
                        bBegin.YBox = currentBoxUpTopValue;
                        bBegin.Trend = PfTrend.Up;
                        bBegin.XDateTime = pDate[nextIndex];
                        listBoxCollection.Add(bBegin);
                        listBoxCheck.Add(bBegin);
                        flagFirst = false;
                    }

                    // From level 10 with boxSize 1 and a count of 3 the top becomes 13, and the X
                    // boxes go at 13, 12 and 11.
                    currentBoxUpTopValue = currentBoxUpTopValue + boxNumber * boxSize;
                    ch = PfTrend.Up;

                    for (int i = 0; i < boxNumber; i++)
                    {
                        PfBox b = new PfBox();                        
                        b.BoxValue = 'X';
                        b.XColumn = xColumn;
                        b.YBox = currentBoxUpTopValue - i * boxSize;
                        b.Trend = ch;
                        b.XDateTime = pDate[nextIndex];
                        listBoxCollection.Add(b);
                        listBoxCheck.Add(b);
                    }

                    // Advanced before break so the main loop begins at the following bar.
                    nextIndex++;
                    break;
                }
                else if (pLowValue[nextIndex] <= currentBoxDownPlus1)
                {
                    //if down                         
                    boxNumber = Convert.ToInt32(PointFigureMath.Truncate(Math.Abs((pLowValue[nextIndex] - currentBoxUpTopValue) / boxSize)));

                    // Marker for a falling start, with Trend Down.
                    if (flagFirst)
                    {
                        PfBox bBeginO = new PfBox();
                        bBeginO.BoxValue = PointFigureMath.MonthSymbol(pDate[nextIndex]);
                        boxTime = pDate[nextIndex].Month;
                        bBeginO.XColumn = xColumn;
                        bBeginO.YBox = currentBoxUpTopValue;
                        bBeginO.Trend = PfTrend.Down;
                        bBeginO.XDateTime = pDate[nextIndex];
                        listBoxCollection.Add(bBeginO);
                        listBoxCheck.Add(bBeginO);
                        flagFirst = false;
                    }

                    ch = PfTrend.Down;
                    // Offsets 1 to count below the level, which has not moved yet: from 10 with
                    // boxSize 1 and a count of 3 the O boxes are at 9, 8 and 7.
                    for (int i = 1; i <= boxNumber; i++)
                    {
                        PfBox b = new PfBox();
                        b.BoxValue = 'O';
                        b.XColumn = xColumn;                        
                        b.YBox = currentBoxUpTopValue - i * boxSize;
                        b.Trend = ch;
                        b.XDateTime = pDate[nextIndex];
                        listBoxCollection.Add(b);
                        listBoxCheck.Add(b);
                    }

                    // The level becomes the column bottom, 7 in the example above.
                    currentBoxUpTopValue = currentBoxUpTopValue - boxNumber * boxSize;
                    nextIndex++;
                    break;
                }
            }

            //set next boundary value
            if (ch == PfTrend.None)
            {
                //none             
                currentBoxUpPlus1 = currentBoxUpTopValue + 1 * boxSize;
                // Reached only when no bar moved a full box, leaving the main loop nothing to
                // scan.
                currentBoxDownPlus1 = currentBoxUpTopValue - reversalBoxNumber * boxSize;
            }
            else if (ch == PfTrend.Down)
            {
                //down              
                currentBoxUpPlus1 = currentBoxUpTopValue + reversalBoxNumber * boxSize;
                // With bottom 7, boxSize 1 and reversal 3, a high of 10 reverses the column and a
                // low of 6 extends it.
                currentBoxDownPlus1 = currentBoxUpTopValue - 1 * boxSize;
            }
            else
            {
                currentBoxUpPlus1 = currentBoxUpTopValue + 1 * boxSize;
                currentBoxDownPlus1 = currentBoxUpTopValue - reversalBoxNumber * boxSize;
                // A rising first column continues under None; with top 13, boxSize 1 and reversal
                // 3 the thresholds are 14 and 10.
                ch = PfTrend.None;
            }

            #endregion

            #region others chart time

            // Each bar is tested once: in the None state the high is checked before the low, in
            // the Down state the low before the high, so only one move is drawn per bar.
            for (int i = nextIndex; i < pHiValue.Length; i++)
            {
                int purposeMonth = pDate[i].Month;

                // None stands for a rising X column; a bar whose high extends it is not tested for
                // a reversal.
                if (ch == PfTrend.None)
                {
                    //none
                    #region none
                    if (pHiValue[i] >= currentBoxUpPlus1)
                    {
                        //if up                         
                        boxNumber = Convert.ToInt32(PointFigureMath.Truncate(Math.Abs((pHiValue[i] - currentBoxUpTopValue) / boxSize)));        
                        
                        // From top 13 with boxSize 1 and a count of 2, the top becomes 15, with
                        // thresholds 16 and, for reversal 3, 12.
                        currentBoxUpTopValue = currentBoxUpTopValue + boxNumber * boxSize;
                        currentBoxUpPlus1 = currentBoxUpTopValue + 1 * boxSize;
                        currentBoxDownPlus1 = currentBoxUpTopValue - reversalBoxNumber * boxSize;
                        // Drawn from the new top downward, 15 and 14 in the example, with Trend
                        // None.
                        for (int j = 0; j < boxNumber; j++)
                        {
                            PfBox b = new PfBox();

                            if (purposeMonth != boxTime)
                            {
                                //if the month changes, mark the box with the month symbol
                                boxTime = purposeMonth;
                                b.BoxValue = PointFigureMath.MonthSymbol(pDate[i]);
                            }
                            else
                            {
                                b.BoxValue = 'X';
                            }

                            b.XDateTime = pDate[i];
                            b.XColumn = xColumn;
                            b.YBox = currentBoxUpTopValue - j * boxSize;
                            b.Trend = ch;
                            listBoxCollection.Add(b);
                            listBoxCheck.Add(b);
                        }
                    }
                    else if (pLowValue[i] <= currentBoxDownPlus1)
                    {
                        //if down                         
                        boxNumber = Convert.ToInt32(PointFigureMath.Truncate(Math.Abs((currentBoxUpTopValue - pLowValue[i])/boxSize)));
                       
                        // The distance here is taken from the level to the low, and Math.Abs makes
                        // the order of subtraction irrelevant; from top 15, a count of 3 gives a
                        // bottom of 12.
                        currentBoxUpTopValue = currentBoxUpTopValue - boxNumber * boxSize;
                        currentBoxDownPlus1 = currentBoxUpTopValue - 1 * boxSize;
                        currentBoxUpPlus1 = currentBoxUpTopValue + reversalBoxNumber * boxSize;
                        ch = PfTrend.Down;

                        // With a one-box reversal the O boxes stay in the current column unless
                        // one of their rows is already taken there; larger reversals always use
                        // the next column.
                        if (reversalBoxNumber == 1)
                        {
                            if (boxNumber >= 1)
                            {
                                //check if any O same as new X in the same row                                
                                bool newColumn = false;
                                foreach (PfBox b in listBoxCheck)
                                {
                                    for (int j = 0; j < boxNumber; j++)
                                    {
                                        double boxYCheck = 0.0;
                                        // Rows are tested from the new bottom upward, the same
                                        // rows the O boxes will fill.
                                        boxYCheck = currentBoxUpTopValue + j * boxSize;
                                        if (b.XColumn == xColumn && Math.Abs(b.YBox - boxYCheck) < 1e-07)
                                        {
                                            xColumn++;
                                            listBoxCheck.Clear();
                                            newColumn = true;
                                            break;
                                        }
                                    }

                                    if (newColumn)
                                        break;
                                }
                            }
                        }
                        else
                        {
                            xColumn++;
                        }

                        // O boxes fill from the new bottom up: with bottom 12 and a count of 3
                        // they sit at 12, 13 and 14.
                        for (int j = 0; j < boxNumber; j++)
                        {
                            PfBox b = new PfBox();

                            if (purposeMonth != boxTime)
                            {
                                //if the month changes, mark the box with the month symbol
                                boxTime = purposeMonth;
                                b.BoxValue = PointFigureMath.MonthSymbol(pDate[i]);
                            }
                            else
                            {
                                b.BoxValue = 'O';
                            }

                            b.XDateTime = pDate[i];
                            b.XColumn = xColumn;
                            b.YBox = currentBoxUpTopValue + j * boxSize;
                            b.Trend = ch;
                            listBoxCollection.Add(b);
                            listBoxCheck.Add(b);
                        }
                    }
                    #endregion
                }
                else if (ch == PfTrend.Down)
                {
                    //down
                    #region down    
                    if (pLowValue[i] <= currentBoxDownPlus1)
                    {
                        //if down                         
                        boxNumber = Convert.ToInt32(PointFigureMath.Truncate(Math.Abs((pLowValue[i]-currentBoxUpTopValue)/boxSize)));
                        // From bottom 12 with boxSize 1 and a count of 2 the bottom becomes 10;
                        // the next fall then needs a low of 9 and a reversal of 3 a high of 13.
                        currentBoxUpTopValue = currentBoxUpTopValue - boxNumber * boxSize;
                        currentBoxUpPlus1 = currentBoxUpTopValue + reversalBoxNumber * boxSize;
                        currentBoxDownPlus1 = currentBoxUpTopValue - 1 * boxSize;
                        for (int j = 0; j < boxNumber; j++)
                        {
                            PfBox b = new PfBox();

                            if (purposeMonth != boxTime)
                            {
                                //if the month changes, mark the box with the month symbol
                                boxTime = purposeMonth;
                                b.BoxValue = PointFigureMath.MonthSymbol(pDate[i]);
                            }
                            else
                            {
                                b.BoxValue = 'O';
                            }

                            b.XDateTime = pDate[i];
                            b.XColumn = xColumn;
                            b.YBox = currentBoxUpTopValue + j * boxSize;
                            b.Trend = ch;
                            listBoxCollection.Add(b);
                            listBoxCheck.Add(b);
                        }
                    }
                    else if (pHiValue[i] >= currentBoxUpPlus1)
                    {
                        //if up                         
                        boxNumber = Convert.ToInt32(PointFigureMath.Truncate(Math.Abs((pHiValue[i]-currentBoxUpTopValue)/boxSize)));                                             
                        // Reversal up from the O column: the top moves up by count boxes and the
                        // thresholds switch to the rising rules before the overlap check.
                        currentBoxUpTopValue = currentBoxUpTopValue + boxNumber * boxSize;
                        ch = PfTrend.Up;
                        currentBoxUpPlus1 = currentBoxUpTopValue + 1 * boxSize;
                        currentBoxDownPlus1 = currentBoxUpTopValue - reversalBoxNumber * boxSize;
                        // Mirror of the one-box check for falls; rows are tested from the new top
                        // downward.
                        if (reversalBoxNumber == 1)
                        {
                            if (boxNumber >= 1)
                            {
                                //check if any X same as new O in the same row
                                bool newColumn = false;
                                foreach (PfBox b in listBoxCheck)
                                {
                                    for (int j = 0; j < boxNumber; j++)
                                    {
                                        double boxYCheck = 0.0;
                                        boxYCheck = currentBoxUpTopValue - j * boxSize;
                                        if (b.XColumn == xColumn && Math.Abs(b.YBox - boxYCheck) < 1e-07)
                                        {
                                            xColumn++;
                                            listBoxCheck.Clear();
                                            newColumn = true;
                                            break;
                                        }
                                    }

                                    if (newColumn)
                                        break;
                                }
                            }
                        }
                        else
                        {
                            xColumn++;
                        }

                        // X boxes of a reversal carry Trend Up because ch is still Up while they
                        // are drawn.
                        for (int j = 0; j < boxNumber; j++)
                        {
                            PfBox b = new PfBox();

                            if (purposeMonth != boxTime)
                            {
                                //if the month changes, mark the box with the month symbol
                                boxTime = purposeMonth;
                                b.BoxValue = PointFigureMath.MonthSymbol(pDate[i]);
                            }
                            else
                            {
                                b.BoxValue = 'X';
                            }

                            b.XDateTime = pDate[i];
                            b.XColumn = xColumn;
                            b.YBox = currentBoxUpTopValue - j * boxSize;
                            b.Trend = ch;
                            listBoxCollection.Add(b);
                            listBoxCheck.Add(b);
                        }

                        // Back to None so the next bar follows the rising-column rules.
                        ch = PfTrend.None;
                    }
                    #endregion
                }
            }
            #endregion

            // Returned in drawing order, unsorted by row within a column.
            return listBoxCollection;
        }
        /// <summary>
        /// ChartPointFigureByHiLowAndClassicScale.
        /// </summary>
        /// <param name="pHiValue">Stock Hi value.</param>
        /// <param name="pLowValue">Stock Low value.</param>
        /// <param name="pDate">DateTime.</param>
        /// <param name="reversalBoxNumber">reversal box number</param>
        public static BoxCollection ChartPointFigureByHiLowAndClassicScale(double[] pHiValue, double[] pLowValue, DateTime[] pDate, int reversalBoxNumber)
        {
            #region Define enums, arrays and variables

            //check if parameters are valid
            if (pDate.Length != pHiValue.Length || pDate.Length != pLowValue.Length)
                throw new ApplicationException(ResourceStrings.a("ᒽᓑᓎᒉᓙᒬᓕᓘᓜᓎᒿᓊᓕᓞᓎᒉᓊᓗᓍᒉᓙᒭᓊᓝᓎᒉᓊᓛᓛᓊᓢᓜᒉᓖᓞᓜᓝᒉᓑᓊᓟᓎᒉᓝᓑᓎᒉᓜᓊᓖᓎᒉᓗᓞᓖᓋᓎᓛᒉᓘᓏᒉᓎᓕᓎᓖᓎᓗᓝᓜᒗ"));

            // The returned collection and the current-column collection, as in the other variants.
            BoxCollection listBoxCollection = new BoxCollection();  //box collection for chart
            BoxCollection listBoxCheck = new BoxCollection();  //box collection for check, use for reversalBoxNumber = 1
            PfTrend ch = PfTrend.None;  //market trend (None/Up/Down)

            // The box size comes from the first high only and is used just to align the starting
            // floor; every later level comes from ProjectPrice and every count from CountBoxesTo.
            double boxValue = PointFigureMath.BoxSize(pHiValue[0]);
            double boxFloor = PointFigureMath.FloorToMultiple(pHiValue[0],boxValue);
            // Thresholds for the first move: one projected box above and one below the floor.
            double upPlus1 = PointFigureMath.ProjectPrice(boxFloor, 1, PfTrend.Up);
            double downPlus1 = PointFigureMath.ProjectPrice(boxFloor, 1, PfTrend.Down);
            int boxNumber = 0;
            int boxXNumber = 1;
            bool flagFirst = true;
            // Replaced by the marker bar's month once the first column is drawn.
            int boxTime = pDate[0].Month;
            int nextIndex = 0;
            nextIndex++;

            #endregion

            #region first chart time

            // Stops at the first bar whose high reaches the upper threshold or whose low reaches
            // the lower one, testing the high first; if none does, nothing is drawn.
            for (; nextIndex < pHiValue.Length; nextIndex++)
            {
                if (pHiValue[nextIndex] >= upPlus1)
                {
                    //if up                    
                    boxNumber = PointFigureMath.CountBoxesTo(boxFloor, pHiValue[nextIndex]);

                    // Marker on the starting floor with the month symbol and Trend Up.
                    if (flagFirst)
                    {
                        PfBox bBegin = new PfBox();
                        bBegin.BoxValue = PointFigureMath.MonthSymbol(pDate[nextIndex]);
                        boxTime = pDate[nextIndex].Month;
                        bBegin.XColumn = boxXNumber;
                        bBegin.YBox = boxFloor;
                        bBegin.Trend = PfTrend.Up;
                        bBegin.XDateTime = pDate[nextIndex];
                        listBoxCollection.Add(bBegin);
                        listBoxCheck.Add(bBegin);
                        flagFirst = false;
                    }

                    ch = PfTrend.Up;
                    // The floor moves to the new top first, then X boxes are projected down from
                    // it with offsets 0 to count-1.
                    boxFloor = PointFigureMath.ProjectPrice(boxFloor, boxNumber, ch);

                    for (int i = 0; i < boxNumber; i++)
                    {
                        PfBox b = new PfBox();
                        b.BoxValue = 'X';
                        b.XColumn = boxXNumber;
                        b.YBox = PointFigureMath.ProjectPrice(boxFloor, i, PfTrend.Down);
                        b.Trend = ch;
                        b.XDateTime = pDate[nextIndex];
                        listBoxCollection.Add(b);
                        listBoxCheck.Add(b);
                    }

                    // Advanced before break so the main loop begins with the next bar.
                    nextIndex++;
                    break;
                }
                else if (pLowValue[nextIndex] <= downPlus1)
                {

                    //if down  
                    boxNumber = PointFigureMath.CountBoxesTo(boxFloor, pLowValue[nextIndex]);

                    // Marker for a falling start, with Trend Down.
                    if (flagFirst)
                    {
                        PfBox bBeginO = new PfBox();
                        bBeginO.BoxValue = PointFigureMath.MonthSymbol(pDate[nextIndex]);
                        boxTime = pDate[nextIndex].Month;
                        bBeginO.XColumn = boxXNumber;
                        bBeginO.YBox = boxFloor;
                        bBeginO.Trend = PfTrend.Down;
                        bBeginO.XDateTime = pDate[nextIndex];
                        listBoxCollection.Add(bBeginO);
                        listBoxCheck.Add(bBeginO);
                        flagFirst = false;
                    }

                    ch = PfTrend.Down;
                    // Offsets 1 to count below the starting floor, leaving the floor itself to the
                    // marker; the floor is lowered only after this loop.
                    for (int i = 1; i <= boxNumber; i++)
                    {
                        PfBox b = new PfBox();
                        b.BoxValue = 'O';
                        b.XColumn = boxXNumber;
                        b.YBox = PointFigureMath.ProjectPrice(boxFloor, i, PfTrend.Down);
                        b.Trend = ch;
                        b.XDateTime = pDate[nextIndex];
                        listBoxCollection.Add(b);
                        listBoxCheck.Add(b);
                    }

                    // The floor becomes the bottom of the first O column.
                    boxFloor = PointFigureMath.ProjectPrice(boxFloor, boxNumber, ch);
                    nextIndex++;
                    break;
                }
            }

            //set next boundary value
            if (ch == PfTrend.None)
            {
                //none              
                upPlus1 = PointFigureMath.ProjectPrice(boxFloor, 1, PfTrend.Up);
                // Reached only when no bar crossed a threshold.
                downPlus1 = PointFigureMath.ProjectPrice(boxFloor, reversalBoxNumber, PfTrend.Down);
            }
            else if (ch == PfTrend.Down)
            {
                //down
                upPlus1 = PointFigureMath.ProjectPrice(boxFloor, reversalBoxNumber, PfTrend.Up);
                // After a falling start, one projected box lower extends the column and
                // reversalBoxNumber boxes higher reverse it.
                downPlus1 = PointFigureMath.ProjectPrice(boxFloor, 1, PfTrend.Down);
            }
            else
            {
                upPlus1 = PointFigureMath.ProjectPrice(boxFloor, 1, PfTrend.Up);
                downPlus1 = PointFigureMath.ProjectPrice(boxFloor, reversalBoxNumber, PfTrend.Down);
                // A rising start is carried on under None, the same hand-off as in the other
                // variants.
                ch = PfTrend.None;
            }

            #endregion

            #region others chart time

            // Each later bar is tested once against the thresholds left by the previous move.
            for (int i = nextIndex; i < pHiValue.Length; i++)
            {
                int purposeMonth = pDate[i].Month;

                // None stands for a rising X column, and the high is tested before the low.
                if (ch == PfTrend.None)
                {
                    //none
                    #region none
                    if (pHiValue[i] >= upPlus1)
                    {
                        //if up                         
                        boxNumber = PointFigureMath.CountBoxesTo(boxFloor, pHiValue[i]);
                        
                        // The floor moves to the new top before drawing, and the thresholds are
                        // reprojected from it.
                        boxFloor = PointFigureMath.ProjectPrice(boxFloor, boxNumber, PfTrend.Up);
                        upPlus1 = PointFigureMath.ProjectPrice(boxFloor, 1, PfTrend.Up);
                        downPlus1 = PointFigureMath.ProjectPrice(boxFloor, reversalBoxNumber, PfTrend.Down);

                        // X boxes at offsets 0 to count-1 projected down from the new top.
                        for (int j = 0; j < boxNumber; j++)
                        {
                            PfBox b = new PfBox();

                            if (purposeMonth != boxTime)
                            {
                                //if the month changes, mark the box with the month symbol
                                boxTime = purposeMonth;
                                b.BoxValue = PointFigureMath.MonthSymbol(pDate[i]);
                            }
                            else
                            {
                                b.BoxValue = 'X';
                            }

                            b.XDateTime = pDate[i];
                            b.XColumn = boxXNumber;
                            b.YBox = PointFigureMath.ProjectPrice(boxFloor, j, PfTrend.Down);
                            b.Trend = ch;
                            listBoxCollection.Add(b);
                            listBoxCheck.Add(b);
                        }
                    }
                    else if (pLowValue[i] <= downPlus1)
                    {
                        //if down                         
                        boxNumber = PointFigureMath.CountBoxesTo(boxFloor, pLowValue[i]);

                        // The floor moves to the new bottom before the overlap check and the
                        // drawing, and the thresholds switch to the falling rules.
                        boxFloor = PointFigureMath.ProjectPrice(boxFloor, boxNumber, PfTrend.Down);
                        upPlus1 = PointFigureMath.ProjectPrice(boxFloor, reversalBoxNumber, PfTrend.Up);
                        downPlus1 = PointFigureMath.ProjectPrice(boxFloor, 1, PfTrend.Down);

                        ch = PfTrend.Down;

                        // With a one-box reversal a new column opens only when a new O row is
                        // already used in the current column; other reversal sizes always open
                        // one.
                        if (reversalBoxNumber == 1)
                        {
                            if (boxNumber >= 1)
                            {
                                //check if any O same as new X in the same row                                
                                bool newColumn = false;
                                foreach (PfBox b in listBoxCheck)
                                {
                                    for (int j = 0; j < boxNumber; j++)
                                    {
                                        double boxYCheck = 0.0;
                                        // Rows are projected up from the new bottom with offsets 0
                                        // to count-1, matching the O boxes drawn below.
                                        boxYCheck = PointFigureMath.ProjectPrice(boxFloor, j, PfTrend.Up);
                                        if (b.XColumn == boxXNumber && Math.Abs(b.YBox - boxYCheck) < 1e-07)
                                        {
                                            boxXNumber++;
                                            listBoxCheck.Clear();
                                            newColumn = true;
                                            break;
                                        }
                                    }

                                    if (newColumn)
                                        break;
                                }
                            }
                        }
                        else
                        {
                            boxXNumber++;
                        }

                        // O boxes from the new bottom upward, with Trend Down.
                        for (int j = 0; j < boxNumber; j++)
                        {
                            PfBox b = new PfBox();

                            if (purposeMonth != boxTime)
                            {
                                //if the month changes, mark the box with the month symbol
                                boxTime = purposeMonth;
                                b.BoxValue = PointFigureMath.MonthSymbol(pDate[i]);
                            }
                            else
                            {
                                b.BoxValue = 'O';
                            }

                            b.XDateTime = pDate[i];
                            b.XColumn = boxXNumber;
                            b.YBox = PointFigureMath.ProjectPrice(boxFloor, j, PfTrend.Up);
                            b.Trend = ch;
                            listBoxCollection.Add(b);
                            listBoxCheck.Add(b);
                        }
                    }
                    #endregion
                }
                else if (ch == PfTrend.Down)
                {
                    //down
                    #region down    
                    if (pLowValue[i] <= downPlus1)
                    {
                        //if down                         
                        boxNumber = PointFigureMath.CountBoxesTo(boxFloor, pLowValue[i]);

                        // The floor is lowered before drawing, and the boxes are then projected up
                        // from it with offsets 0 to count-1.
                        boxFloor = PointFigureMath.ProjectPrice(boxFloor, boxNumber, PfTrend.Down);
                        upPlus1 = PointFigureMath.ProjectPrice(boxFloor, reversalBoxNumber, PfTrend.Up);
                        downPlus1 = PointFigureMath.ProjectPrice(boxFloor, 1, PfTrend.Down);

                        for (int j = 0; j < boxNumber; j++)
                        {
                            PfBox b = new PfBox();

                            if (purposeMonth != boxTime)
                            {
                                //if the month changes, mark the box with the month symbol
                                boxTime = purposeMonth;
                                b.BoxValue = PointFigureMath.MonthSymbol(pDate[i]);
                            }
                            else
                            {
                                b.BoxValue = 'O';
                            }

                            b.XDateTime = pDate[i];
                            b.XColumn = boxXNumber;
                            b.YBox = PointFigureMath.ProjectPrice(boxFloor, j, PfTrend.Up);
                            b.Trend = ch;
                            listBoxCollection.Add(b);
                            listBoxCheck.Add(b);
                        }
                    }
                    else if (pHiValue[i] >= upPlus1)
                    {
                        //if up                      
                        boxNumber = PointFigureMath.CountBoxesTo(boxFloor, pHiValue[i]);
                        // The floor becomes the new top and the thresholds switch to the rising
                        // rules before the overlap check.
                        boxFloor = PointFigureMath.ProjectPrice(boxFloor, boxNumber, PfTrend.Up);
                        ch = PfTrend.Up;
                        upPlus1 = PointFigureMath.ProjectPrice(boxFloor, 1, PfTrend.Up);
                        downPlus1 = PointFigureMath.ProjectPrice(boxFloor, reversalBoxNumber, PfTrend.Down);

                        if (reversalBoxNumber == 1)
                        {
                            if (boxNumber >= 1)
                            {
                                bool newColumn = false;
                                foreach (PfBox b in listBoxCheck)
                                {
                                    for (int j = 0; j < boxNumber; j++)
                                    {
                                        double boxYCheck = 0.0;
                                        // Rows projected down from the new top with offsets 0 to
                                        // count-1, the same rows the X boxes take.
                                        boxYCheck = PointFigureMath.ProjectPrice(boxFloor, j, PfTrend.Down); ;
                                        if (b.XColumn == boxXNumber && Math.Abs(b.YBox - boxYCheck) < 1e-07)
                                        {
                                            boxXNumber++;
                                            listBoxCheck.Clear();
                                            newColumn = true;
                                            break;
                                        }
                                    }

                                    if (newColumn)
                                        break;
                                }
                            }
                        }
                        else
                        {
                            boxXNumber++;
                        }

                        // X boxes carry Trend Up while ch is still Up.
                        for (int j = 0; j < boxNumber; j++)
                        {
                            PfBox b = new PfBox();

                            if (purposeMonth != boxTime)
                            {
                                //if the month changes, mark the box with the month symbol
                                boxTime = purposeMonth;
                                b.BoxValue = PointFigureMath.MonthSymbol(pDate[i]);
                            }
                            else
                            {
                                b.BoxValue = 'X';
                            }

                            b.XDateTime = pDate[i];
                            b.XColumn = boxXNumber;
                            b.YBox = PointFigureMath.ProjectPrice(boxFloor, j, PfTrend.Down);
                            b.Trend = ch;
                            listBoxCollection.Add(b);
                            listBoxCheck.Add(b);
                        }

                        // Back to None so the next bar is handled as a rising column.
                        ch = PfTrend.None;
                    }
                    #endregion
                }
            }
            #endregion

            // Returned in drawing order, not sorted by row within a column.
            return listBoxCollection;
        }
    }
}
