/*
 * Point-and-figure price arithmetic built on banded box sizes: prices from 0 to under 5 use boxes
 * of 0.25, to under 20 use 0.5, to under 100 use 1, and above that 2. BoxSize and NextBoxLevel
 * give a price's step and the upper edge of its band, and FloorToMultiple snaps a price onto that
 * step's grid. IsLevelBoundary and BoxStepForTrend choose the step where a move meets 0, 5, 20 or
 * 100. CountBoxesTo counts boxes between two prices band by band, and ProjectPrice walks a given
 * number of boxes from a start price.
 */
using System;
using EvneRen.Controls;

internal class PointFigureMath
{
    /// <summary>
    /// Indexed by month minus one: January to September map to '1' to '9', October to December to
    /// 'A' to 'C'.
    /// </summary>
    private static char[] monthSymbols = new char[] { '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C' };

    /// <summary>
    /// Math.Floor rounds toward negative infinity, so (7.3, 0.5) gives 7.0 and (-0.3, 0.5) gives
    /// -0.5; a step of 0 yields NaN.
    /// </summary>
    public static double FloorToMultiple(double value, float step)
    {
        double stepValue = Convert.ToDouble(step);
        return Math.Floor(value / stepValue) * stepValue;
    }

    public static double FloorToMultiple(double value, double step)
    {
        return Math.Floor(value / step) * step;
    }

    public static double FloorToMultiple(double value, int step)
    {
        double stepValue = Convert.ToDouble(step);
        return Math.Floor(value / stepValue) * stepValue;
    }

    /// <summary>
    /// The int cast drops the fraction toward zero, so 3.4 becomes 3 and -2.7 becomes -2; box
    /// counts use this to ignore partial boxes.
    /// </summary>
    public static double Truncate(double value)
    {
        return (int)value;
    }

    /// <summary>
    /// Any trend other than Up or Down yields 0, so ProjectPrice leaves the price unmoved for None.
    /// </summary>
    public static double TrendSign(PfTrend trend)
    {
        double sign = 0d;
        if (trend == PfTrend.Up)
            sign = 1d;
        else if (trend == PfTrend.Down)
            sign = -1d;
        else if (trend == PfTrend.None)
            sign = 0d;
        return sign;
    }

    public static char MonthSymbol(DateTime date)
    {
        return monthSymbols[date.Month - 1];
    }

    public static double BoxSize(int price)
    {
        return BoxSize(Convert.ToDouble(price));
    }

    public static double BoxSize(float price)
    {
        return BoxSize(Convert.ToDouble(price));
    }

    /// <summary>
    /// Bands are closed below and open above, so 5 already gets 0.5; negative prices and NaN match
    /// no branch and get 0.
    /// </summary>
    public static double BoxSize(double price)
    {
        double boxSize = 0d;
        if (0d <= price && price < 5d)
            boxSize = 0.25;
        else if (5d <= price && price < 20d)
            boxSize = 0.5;
        else if (20d <= price && price < 100d)
            boxSize = 1d;
        else if (100d <= price)
            boxSize = 2d;
        return boxSize;
    }

    /// <summary>
    /// A price equal to an edge gets the next edge, so 5 gives 20; 100 and above give 99999,
    /// negatives 0.
    /// </summary>
    public static double NextBoxLevel(double price)
    {
        double level = 0d;
        if (0d <= price && price < 5d)
            level = 5d;
        else if (5d <= price && price < 20d)
            level = 20d;
        else if (20d <= price && price < 100d)
            level = 100d;
        else if (100d <= price)
            level = 99999d;
        return level;
    }

    public static double NextBoxLevel(float price)
    {
        return NextBoxLevel(Convert.ToDouble(price));
    }

    public static double NextBoxLevel(int price)
    {
        return NextBoxLevel(Convert.ToDouble(price));
    }

    public static bool IsLevelBoundary(double price)
    {
        // The tolerance lets prices built by repeated addition still match an edge.
        const double tolerance = 1e-07;
        return Math.Abs(price - 0d) <= tolerance
            || Math.Abs(price - 5d) <= tolerance
            || Math.Abs(price - 20d) <= tolerance
            || Math.Abs(price - 100d) <= tolerance;
    }

    public static double BoxStepForTrend(double price, PfTrend trend)
    {
        // Up trends count a price equal to a level as part of the band above it, and down trends
        // as part of the band below it; down prices under 5 get a step of 0.
        double step = 0d;
        if (trend == PfTrend.Up)
        {
            if (0d <= price && price < 5d)
                step = 0.25;
            else if (5d <= price && price < 20d)
                step = 0.5;
            else if (20d <= price && price < 100d)
                step = 1d;
            else if (100d <= price)
                step = 2d;
        }
        else if (trend == PfTrend.Down)
        {
            // ProjectPrice calls this only on edges, where a down step is the box of the band
            // below: at exactly 20 it is 0.5.
            if (5d <= price && price < 20d)
                step = 0.25;
            else if (20d <= price && price < 100d)
                step = 0.5;
            else if (100d <= price)
                step = 1d;
        }
        return step;
    }

    public static int CountBoxes(double start, float target)
    {
        return CountBoxesTo(start, Convert.ToDouble(target));
    }

    /// <summary>
    /// The start is first snapped down to its own box grid, and the distance is split at every band
    /// edge crossed so each stretch is divided by its own box size, with the partial box in each
    /// stretch truncated.
    /// </summary>
    public static int CountBoxesTo(double start, double target)
    {
        double boxSize = BoxSize(start);
        double level = FloorToMultiple(start, boxSize);
        double bound = 0d;
        int count = 0;
        PfTrend trend = PfTrend.None;
        // A target equal to the snapped start takes the Down branch, which counts 0 boxes.
        if (target > level)
            trend = PfTrend.Up;
        else
            trend = PfTrend.Down;

        if (trend == PfTrend.Up)
        {
            bound = NextBoxLevel(level);
            if (target <= bound)
            {
                boxSize = BoxSize(level);
                // Within one band: start 18.3 snaps to 18.0, and target 19.8 gives trunc(1.8 /
                // 0.5) = 3.
                count = Convert.ToInt32(Truncate(Math.Abs((target - level) / boxSize)));
            }
            else
            {
                boxSize = BoxSize(level);
                // Across an edge: from 18.3 to 22 this counts trunc(2 / 0.5) = 4 boxes from 18 to
                // 20, then the loop adds trunc(2 / 1) = 2, giving 6.
                count = Convert.ToInt32(Truncate(Math.Abs((level - bound) / boxSize)));
                double next = 0d;
                while (target > bound)
                {
                    next = NextBoxLevel(bound);
                    // Ends in the band holding the target; the second test also ends the loop once
                    // NextBoxLevel stops rising, as it does for bounds of 99999 or more.
                    if (target <= next || next <= bound)
                    {
                        boxSize = BoxSize(bound);
                        count += Convert.ToInt32(Truncate(Math.Abs((bound - target) / boxSize)));
                        break;
                    }
                    // The target lies past the next edge, so the whole band is added; from 3 to
                    // 150 this adds 30 boxes for 5 to 20 and 80 for 20 to 100.
                    boxSize = BoxSize(bound);
                    bound = FloorToMultiple(bound, boxSize);
                    next = NextBoxLevel(bound);
                    count += Convert.ToInt32(Truncate(Math.Abs((bound - next) / boxSize)));
                    bound = next;
                }
            }
        }
        else if (trend == PfTrend.Down)
        {
            // Walks the same bands upward from the lower price, the target, toward the snapped
            // start: from 22 down to 18.3 this counts trunc(1.7 / 0.5) = 3 and then trunc(2 / 1) =
            // 2, giving 5.
            bound = NextBoxLevel(target);
            if (level <= bound)
            {
                boxSize = BoxSize(target);
                count = Convert.ToInt32(Truncate(Math.Abs((target - level) / boxSize)));
            }
            else if (level > bound)
            {
                boxSize = BoxSize(target);
                count = Convert.ToInt32(Truncate(Math.Abs((target - bound) / boxSize)));
                double next = 0d;
                while (level > bound)
                {
                    next = NextBoxLevel(bound);
                    if (level <= next || next <= bound)
                    {
                        boxSize = BoxSize(bound);
                        count += Convert.ToInt32(Truncate(Math.Abs((bound - level) / boxSize)));
                        break;
                    }
                    boxSize = BoxSize(bound);
                    bound = FloorToMultiple(bound, boxSize);
                    next = NextBoxLevel(bound);
                    count += Convert.ToInt32(Truncate(Math.Abs((bound - next) / boxSize)));
                    bound = next;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Adds TrendSign times the current step once per box, starting from the snapped start; a box
    /// count of 0 or less returns the snapped start.
    /// </summary>
    public static double ProjectPrice(double start, int boxes, PfTrend trend)
    {
        double boxSize = BoxSize(start);
        double price = FloorToMultiple(start, boxSize);
        for (int i = 0; i < boxes; i++)
        {
            // The check before each move covers a start on an edge, whose BoxSize is the band
            // above: projecting down from 20 steps by 0.5 to 19.5, not by 1.
            if (IsLevelBoundary(price))
                boxSize = BoxStepForTrend(price, trend);
            price += TrendSign(trend) * boxSize;
            // Switches the step as soon as a move lands on an edge, so 19 up 3 boxes gives 19.5,
            // 20, 21; a down walk landing on 0 gets step 0 and stays there.
            if (IsLevelBoundary(price))
                boxSize = BoxStepForTrend(price, trend);
        }
        return price;
    }
}
