/*
 * Builds random display names from two comma-separated text resources held in shared static lists.
 * Each generator loads the lists on first use, so callers need not call LoadNames first;
 * GenerateName returns "First Last." form.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

class NameGenerator
{
  public static List<string> FirstNames;
  public static List<string> LastNames;

  /// <summary>
  /// Each call replaces both lists. Text is split on commas only, so "Ann, Bob" yields "Ann" and "
  /// Bob" with the space kept.
  /// </summary>
  public static void LoadNames()
  {
    FirstNames = new List<string>();
    LastNames = new List<string>();

    TextAsset first = Resources.Load("FirstNames") as TextAsset;
    string firstData = first.text;
    string[] firstNames = firstData.Split(','); 
    foreach (string name in firstNames)
    {
      FirstNames.Add(name);
    }

    TextAsset last = Resources.Load("LastNames") as TextAsset;
    string lastData = last.text;
    string[] lastNames = lastData.Split(',');
    foreach (string name in lastNames)
    {
      LastNames.Add(name);
    }
  }
  public static string GenerateName()
  {
    if (FirstNames == null || LastNames == null)
    {
      LoadNames();
    }
    // The char operands join as text because the left side is already a string.
    return GenerateFirst() + ' ' + GenerateLast() + '.';
  }

  public static string GenerateFirst()
  {
    if (FirstNames == null)
    {
      LoadNames();
    }
    int index = UnityEngine.Random.Range(0, FirstNames.Count - 1);
    string firstName = FirstNames[index];
    return firstName;
  }

  public static string GenerateLast()
  {
    if (LastNames == null)
    {
      LoadNames();
    }
    int index = UnityEngine.Random.Range(0, LastNames.Count - 1);
    string lastName = LastNames[index];
    return lastName;
  }
}
