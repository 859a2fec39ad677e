/*
 * Tracks a 30-day trial per prefix, storing an encrypted start date under HKEY_CURRENT_USER. The
 * first check finds no value, stores today and reports 30 days. Later checks decode the date and
 * test whether today lies from start to start plus 30 days.
 */
using System;
using Microsoft.Win32;

internal sealed class TrialTracker
{
    private string valuePrefix;
    public TrialTracker(string prefix)
    {
        this.valuePrefix = prefix;
    }
    /// <summary>
    /// Opens the root key writable and creates the subkey if needed. It then writes the value under
    /// the prefix plus a fixed suffix.
    /// </summary>
    private void WriteStoredValue(string value)
    {
        RegistryKey rootKey = Registry.CurrentUser.OpenSubKey(ResourceStrings.GetString(-1958817024), true);
        rootKey.CreateSubKey(ResourceStrings.GetString(-1958816961));
        RegistryKey subKey = rootKey.OpenSubKey(ResourceStrings.GetString(-1958816961), true);
        string valueName = this.valuePrefix + ResourceStrings.GetString(-1958816977);
        rootKey.CreateSubKey(valueName);
        subKey.SetValue(valueName, value);
        subKey.Close();
        rootKey.Close();
    }
    private string ReadStoredValue()
    {
        RegistryKey key = Registry.CurrentUser.OpenSubKey(ResourceStrings.GetString(-1958816934));
        // A missing key yields null, which IsTrialValid treats as a first run.
        if (key == null)
        {
            return null;
        }
        string value = (string)key.GetValue(this.valuePrefix + ResourceStrings.GetString(-1958816977));
        key.Close();
        return value;
    }
    public bool IsTrialValid(out int daysLeft)
    {
        daysLeft = 0;
        string stored = this.ReadStoredValue();
        if (stored == null || string.Empty.Equals(stored))
        {
            this.StoreToday();
            daysLeft = 30;
            return true;
        }
        DateTime start = this.ParseStoredDate(stored);
        DateTime end;
        TimeSpan remaining;
        DateTime invalid = DateTime.MaxValue;
        // MaxValue marks an undecodable value, so the trial is reported invalid with daysLeft 0.
        if (invalid.Equals(start))
        {
            return false;
        }
        end = start.AddDays(30.0);
        remaining = end - DateTime.Today;
        // Whole days only. With a start 10 days ago it gives 20, and after expiry it turns
        // negative.
        daysLeft = remaining.Days;
        DateTime today = DateTime.Today;
        // Also false when today is earlier than the stored start.
        return today.CompareTo(start) >= 0 && DateTime.Today.CompareTo(end) <= 0;
    }
    private void StoreToday()
    {
        string encoded = this.FormatDate(DateTime.Today);
        this.WriteStoredValue(encoded);
    }
    internal DateTime ParseStoredDate(string value)
    {
        // Any decoding or parsing exception leaves the MaxValue sentinel.
        DateTime result = DateTime.MaxValue;
        try
        {
            result = LicenseHelper.DecodeDate(value);
        }
        catch (Exception)
        {
        }
        return result;
    }
    internal string FormatDate(DateTime date)
    {
        return LicenseHelper.EncodeDate(date);
    }
}
