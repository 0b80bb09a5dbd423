/*
 * Provides argument guards that throw ArgumentNullException or ArgumentOutOfRangeException, and
 * stack-walk checks on who invoked a method. Each Is check takes a StackTrace without its own
 * frame and hands it to FindCallingMethod, which skips frames declared in SecurityChecks to find
 * the callee, the method that asked for the check, then walks on to the first frame of a different
 * method, treating chained constructors and some same-named overloads as part of the callee. A
 * missing frame, method or declaring type makes each check return false.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Diagnostics;

class SecurityChecks
{
    [DllImport("mscoree", CharSet = CharSet.Unicode, EntryPoint = "StrongNameSignatureVerification")]
    private static extern int StrongNameSignatureVerification(string wszFilePath, [In] int dwFlags, out int pfWasVerified);

    private SecurityChecks()
    {
    }

    #region Argument helpers

    public static void ThrowIfNull(object obj, string name, string message)
    {
        if (obj == null)
            throw new ArgumentNullException(name, message);
    }

    public static void ThrowIfNull(object obj, string name)
    {
        ThrowIfNull(obj, name, null);
    }

    /// <summary>
    /// Passes only when val &gt; exclMin; with exclMin 0, both 0 and negatives throw with val
    /// attached.
    /// </summary>
    public static void ThrowIfLessOrEqual(int val, int exclMin, string name)
    {
        if (val > exclMin)
            return;

        throw new ArgumentOutOfRangeException(name, val, null);
    }

    /// <summary>
    /// Inclusive lower bound: val 0 with inclMin 0 passes, -1 throws.
    /// </summary>
    public static void ThrowIfLess(int val, int inclMin, string name)
    {
        if (val >= inclMin)
            return;

        throw new ArgumentOutOfRangeException(name, val, null);
    }

    /// <summary>
    /// Exclusive upper bound, as for an index against a count: val equal to exclMax throws.
    /// </summary>
    public static void ThrowIfGreaterOrEqual(int val, int exclMax, string name)
    {
        if (val < exclMax)
            return;

        throw new ArgumentOutOfRangeException(name, val, null);
    }

    public static void ThrowIfGreater(int val, int inclMax, string name)
    {
        if (val <= inclMax)
            return;

        throw new ArgumentOutOfRangeException(name, val, null);
    }

    #endregion

    #region Security helpers

    public static bool IsCallerAssignableTo(Type caller)
    {
        // Skipping one frame drops this method, so frame 0 is whoever called the check.
        StackTrace sfCallstack = new StackTrace(1);

        MethodBase mbhCaller;
        MethodBase mbhCallee = FindCallingMethod(sfCallstack, out mbhCaller);

        if (mbhCaller == null || mbhCaller.DeclaringType == null || mbhCallee == null || mbhCallee.DeclaringType == null)
            return false;

        // Tests the type of the callee, the method that invoked this check, not its caller: true
        // when that type is caller or derives from or implements it.
        return caller.IsAssignableFrom(mbhCallee.DeclaringType);
    }

    public static bool IsCallerFromSameType()
    {
        StackTrace sfCallstack = new StackTrace(1);

        MethodBase mbhCaller;
        MethodBase mbhCallee = FindCallingMethod(sfCallstack, out mbhCaller);

        if (mbhCaller == null || mbhCaller.DeclaringType == null || mbhCallee == null || mbhCallee.DeclaringType == null)
            return false;

        // True when the callee's type is the caller's type or derives from it.
        return mbhCaller.DeclaringType.IsAssignableFrom(mbhCallee.DeclaringType);
    }

    public static bool IsCallerInAssembly(Assembly asm)
    {
        StackTrace sfCallstack = new StackTrace(1);

        MethodBase mbhCaller;
        MethodBase mbhCallee = FindCallingMethod(sfCallstack, out mbhCaller);

        if (mbhCaller == null || mbhCaller.DeclaringType == null || mbhCallee == null || mbhCallee.DeclaringType == null)
            return false;

        if (asm != mbhCallee.ReflectedType.Assembly)
            return false;

        return true;
    }

    public static bool IsCalledFromCallingAssembly()
    {
        // The stack walk skips this frame because it belongs to SecurityChecks, so the callee
        // found is the method that invoked this helper.
        return SecurityChecks.IsCallerInAssembly(Assembly.GetCallingAssembly());
    }

    /// <summary>
    /// Returns the caller and sets callee, or returns null when a frame, method or declaring type
    /// is missing or the stack runs out.
    /// </summary>
    private static MethodBase FindCallingMethod(StackTrace callstack, out MethodBase callee)
    {
        int iFrame = 0;

        callee = null;
        StackFrame sf = null;
        for (; iFrame < callstack.FrameCount; iFrame++)
        {
            sf = callstack.GetFrame(iFrame);
            if (sf == null)
                return null;

            callee = sf.GetMethod();
            if (callee == null || callee.DeclaringType == null)
                return null;

            if (callee.DeclaringType != typeof(SecurityChecks))
                break;

            callee = null;
        }

        if (callee == null)
            return null;

        iFrame++;
        for (; iFrame < callstack.FrameCount; iFrame++)
        {
            sf = callstack.GetFrame(iFrame);
            if (sf == null)
                return null;

            MethodBase cur = sf.GetMethod();
            if (cur == null || cur.DeclaringType == null)
                return null;

            if (callee.DeclaringType != cur.DeclaringType || callee.Name != cur.Name)
                return cur;

            // Chained constructors of the same type are skipped as part of the callee.
            if (callee.IsConstructor)
            {
                if (!cur.IsConstructor)
                    return cur;
            }
            else
            {
                if (cur.IsConstructor)
                    return cur;

                MethodInfo miCallee = callee as MethodInfo;
                MethodInfo miCaller = cur as MethodInfo;

                ParameterInfo[] pisA1 = miCallee.GetParameters();
                ParameterInfo[] pisA2 = miCaller.GetParameters();

                if (pisA1 == null && pisA2 == null)
                    return cur;

                if (pisA2 != null)
                {
                    if (pisA1 == null)
                        return cur;

                    // Same-named method: skipped when its parameter types match the callee's
                    // leading ones, including recursion; callee Run(int, string) skips Run(int)
                    // but returns Run(string). A frame with more parameters than the callee is
                    // also skipped.
                    if (pisA1.Length >= pisA2.Length)
                    {
                        for (int i = 0; i < pisA2.Length; i++)
                        {
                            if (pisA1[i].ParameterType != pisA2[i].ParameterType)
                                return cur;
                        }
                    }
                }
            }
        }

        return null;
    }

    public static bool IsStrongNameValid(string file)
    {
        int lVerify;
        // Only the out flag decides the result, which is valid when it equals 1; the function's
        // return value is not checked.
        StrongNameSignatureVerification(file, 1, out lVerify);
        return (lVerify == 1);
    }

    #endregion
}
