/*
 * Maps patient identities and study and series UIDs to short pronounceable pseudonyms of the form
 * cvcv, cvcv.cv and cvcv.cv.cv, built from a 19-consonant and 6-vowel alphabet. It also maps each
 * UID to a replacement UID, so the same source always yields the same replacements. Anonymize
 * derives the patient part first, then the study part under that prefix, then the series part
 * under the study prefix, reusing stored mappings and otherwise allocating the next free
 * two-letter suffix. All mappings live in six dictionaries on one lazily loaded instance from
 * TheInstance, which needs AnonymizerXmlFilePath set before its first call. DictionariesSerialize
 * writes the dictionaries as gzipped binary data in Base64 lines, and DictionariesDeSerialize
 * reads them back in the same order; ToString and ToCsv report the mapping by joining series,
 * study and patient entries on their shared prefixes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Zalvevex.WIF
{
  /// <summary>
  /// Holds the pseudonym dictionaries; the constructor is private, so callers obtain the shared
  /// instance through TheInstance.
  /// </summary>
  [Serializable()]
  public class Anonymizer
  {
    /// <summary>
    /// Names the five string-to-string mappings so GetDict can return one of them by value.
    /// </summary>
    private enum DictType
    {
      Name2Cvcv,
      StudyUid2CvcvCv,
      SeriesUid2CvcvCvCv,
      StudyUid2NewGuid,
      SeriesUid2NewGuid,
    };

    /// <summary>
    /// Key is the patient name concatenated with date of birth and sex, value the four-letter cvcv
    /// pseudonym; the same name with a different birth date or sex gets its own entry.
    /// </summary>
    private Dictionary<string, string> _dictName2Cvcv;
    /// <summary>
    /// Original study UID to the seven-character cvcv.cv; its first four characters are the patient
    /// pseudonym.
    /// </summary>
    private Dictionary<string, string> _dictStudyUid2CvcvCv;
    /// <summary>
    /// Original series UID to the ten-character cvcv.cv.cv; its first seven characters are the
    /// study pseudonym.
    /// </summary>
    private Dictionary<string, string> _dictSeriesUid2CvcvCvCv;
    /// <summary>
    /// Original study UID to the replacement UID from AnonymizeUidToNewGuid; entries are removed
    /// whenever the matching pseudonym entry is dropped, so a new one is issued on the next call.
    /// </summary>
    private Dictionary<string, string> _dictStudyUid2NewGuid;
    /// <summary>
    /// Same as the study map, for series UIDs.
    /// </summary>
    private Dictionary<string, string> _dictSeriesUid2NewGuid;
    /// <summary>
    /// Series pseudonym to the ten source fields stored by Anonymize, in the order used by the CSV
    /// header.
    /// </summary>
    private Dictionary<string, string[]> _dictCvcvCvCv2LongSrc;
    /// <summary>
    /// Set whenever a dictionary changes; DictionariesSerialize writes only while it is true and
    /// clears it afterwards. It starts true, so a freshly built instance is written on its first
    /// save.
    /// </summary>
    private bool _isNewState;

    /// <summary>
    /// Lazily created shared instance returned by TheInstance.
    /// </summary>
    static private Anonymizer TheInstance_ano;
    /// <summary>
    /// 19 consonants and 6 vowels; their lengths are the radices used by Number2Cv, Number2Cvcv and
    /// Cvcv2Number, so changing either alphabet changes every generated pseudonym and the meaning
    /// of stored ones.
    /// </summary>
    private static string _consonants = "bdfghjklmnpqrstvwxz";
    private static string _vowels = "aeiouy";

    /// <summary>
    /// Backing field of AnonymizerXmlFilePath, the file that is both loaded and saved.
    /// </summary>
    public static string _AnonymizerXmlFilePath;

    Anonymizer()
    {
      _dictName2Cvcv           = new Dictionary<string, string>();
      _dictStudyUid2CvcvCv     = new Dictionary<string, string>();
      _dictSeriesUid2CvcvCvCv  = new Dictionary<string, string>();

      _dictStudyUid2NewGuid    = new Dictionary<string, string>();
      _dictSeriesUid2NewGuid   = new Dictionary<string, string>();

      _dictCvcvCvCv2LongSrc    = new Dictionary<string, string[]>();
      _isNewState              = true;
    }

    /// <summary>
    /// True only for a ten-character string shaped consonant, vowel, consonant, vowel, dot,
    /// consonant, vowel, dot, consonant, vowel, e.g. 'bado.fe.ki'. The pattern is unanchored but
    /// spans ten characters itself, so together with the length check it must match the whole
    /// string.
    /// </summary>
    public static bool IsAnonymizedCvcvCvCv(string cvcvCvCv)
    {
      if (cvcvCvCv.Length == 10)
      {
        string regex = "[" + _consonants + "][" + _vowels + "]";
        Regex r = new Regex(regex + regex + "\\." + regex + "\\." + regex);
        if (r.Match(cvcvCvCv).Success)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Returns the dictionary field named by type, or null for a value outside the enum. It reads
    /// the field at call time, so callers see dictionaries replaced by the Ensure methods.
    /// </summary>
    Dictionary<string, string> GetDict(DictType type)
    {
      Dictionary<string, string> dict = null;
      switch (type)
      {
        case DictType.Name2Cvcv         : {dict = _dictName2Cvcv        ;} break;
        case DictType.StudyUid2CvcvCv   : {dict = _dictStudyUid2CvcvCv  ;} break;
        case DictType.SeriesUid2CvcvCvCv: {dict = _dictSeriesUid2CvcvCvCv;} break;
        case DictType.StudyUid2NewGuid  : {dict = _dictStudyUid2NewGuid ;} break;
        case DictType.SeriesUid2NewGuid : {dict = _dictSeriesUid2NewGuid ;} break;
      }
      return dict;
    }
    /// <summary>
    /// Forces key to map to value in _dictName2Cvcv: drops other keys already holding that value,
    /// drops key if it holds a different value, then adds the pair. For example, with {A:'bado',
    /// B:'kifu'}, a call for B with 'bado' removes A and B's old entry and leaves {B:'bado'}. value
    /// itself is not modified.
    /// </summary>
    void EnsurePatientKeyValueMatching(DictType type, string key, ref string value)
    {
        // Ensure uniquess of VALUE
        if (_dictName2Cvcv.ContainsValue(value))
        {
            // Works on a copy because a Dictionary cannot be modified while it is being
            // enumerated; the copy replaces the field afterwards.
            Dictionary<string, string> cleanDict = new Dictionary<string, string>(_dictName2Cvcv);
            foreach (KeyValuePair<string, string> kvp in _dictName2Cvcv)
            {
                if (kvp.Key != key && kvp.Value == value)
                {
                    cleanDict.Remove(kvp.Key);
                }
            }

            _dictName2Cvcv = cleanDict;
        } // Ensure uniquess of VALUE

        // Ensure the Key/Value pair is coherent
        if (_dictName2Cvcv.ContainsKey(key) && _dictName2Cvcv[key] != value)
        {
            _dictName2Cvcv.Remove(key);
        } // Ensure the Key/Value pair is coherent

        // Update dictionnaries if necessary
        if (!_dictName2Cvcv.ContainsKey(key))
        {
            _dictName2Cvcv.Add(key, value);
        } // Update dictionnaries if necessary
    }

    /// <summary>
    /// Same three steps as EnsurePatientKeyValueMatching on the study map; every study UID it drops
    /// also loses its replacement UID, so AnonymizeUidToNewGuid issues a fresh one.
    /// </summary>
    void EnsureStudyKeyValueMatching(DictType type, string key, ref string value)
    {
        // Ensure uniquess of VALUE
        if (_dictStudyUid2CvcvCv.ContainsValue(value))
        {
            Dictionary<string, string> cleanDict = new Dictionary<string, string>(_dictStudyUid2CvcvCv);
            foreach (KeyValuePair<string, string> kvp in _dictStudyUid2CvcvCv)
            {
                if (kvp.Key != key && kvp.Value == value)
                {
                    cleanDict.Remove(kvp.Key);
                    _dictStudyUid2NewGuid.Remove(kvp.Key);
                }
            }

            _dictStudyUid2CvcvCv = cleanDict;
        } // Ensure uniquess of VALUE

        // Ensure the Key/Value pair is coherent
        if (_dictStudyUid2CvcvCv.ContainsKey(key) && _dictStudyUid2CvcvCv[key] != value)
        {
            _dictStudyUid2CvcvCv.Remove(key);
            _dictStudyUid2NewGuid.Remove(key);
        } // Ensure the Key/Value pair is coherent

        // Update dictionnaries if necessary
        if (!_dictStudyUid2CvcvCv.ContainsKey(key))
        {
            _dictStudyUid2CvcvCv.Add(key, value);
        } // Update dictionnaries if necessary
    }

    /// <summary>
    /// Series counterpart of EnsureStudyKeyValueMatching, pruning _dictSeriesUid2NewGuid alongside.
    /// </summary>
    void EnsureSeriesKeyValueMatching(DictType type, string key, ref string value)
    {
        // Ensure uniquess of VALUE
        if (_dictSeriesUid2CvcvCvCv.ContainsValue(value))
        {
            Dictionary<string, string> cleanDict = new Dictionary<string, string>(_dictSeriesUid2CvcvCvCv);
            foreach (KeyValuePair<string, string> kvp in _dictSeriesUid2CvcvCvCv)
            {
                if (kvp.Key != key && kvp.Value == value)
                {
                    cleanDict.Remove(kvp.Key);
                    _dictSeriesUid2NewGuid.Remove(kvp.Key);
                }
            }

            _dictSeriesUid2CvcvCvCv = cleanDict;
        } // Ensure uniquess of VALUE

        // Ensure the Key/Value pair is coherent
        if (_dictSeriesUid2CvcvCvCv.ContainsKey(key) && _dictSeriesUid2CvcvCvCv[key] != value)
        {
            _dictSeriesUid2CvcvCvCv.Remove(key);
            _dictSeriesUid2NewGuid.Remove(key);
        } // Ensure the Key/Value pair is coherent

        // Update dictionnaries if necessary
        if (!_dictSeriesUid2CvcvCvCv.ContainsKey(key))
        {
            _dictSeriesUid2CvcvCvCv.Add(key, value);
        }// Update dictionnaries if necessary
    }

    /// <summary>
    /// Returns the stored replacement for key, creating it from the UID of a new WifObject on first
    /// sight; later calls with the same key get the same value.
    /// </summary>
    void AnonymizeUidToNewGuid(DictType type, string key, ref string guid)
    {
        Dictionary<string, string> dict = GetDict(type);
        if (!dict.ContainsKey(key))
        {
            WifObject wo = new WifObject();
            dict[key] = wo.UID;
        }
        guid = dict[key];
    }

    /// <summary>
    /// Convenience overload that passes an empty folder path to the full overload.
    /// </summary>
    public void Anonymize(ref string patientsName, ref string studyUid, ref string seriesUid, ref string studyNewGuid, ref string seriesNewGuid, 
      string forcedFirstChar, string patientAge, string patientDoB, string patientSex, string institutionName, string referringDoc, string studyDateTime, 
      string seriesDateTime, string studyId, string seriesId, string forcedName, string codeOrTest="")
    {
      Anonymize(ref patientsName, ref studyUid, ref seriesUid, ref studyNewGuid, ref seriesNewGuid, 
        forcedFirstChar, patientAge, patientDoB, patientSex, institutionName, referringDoc, studyDateTime, 
        seriesDateTime, studyId, seriesId, forcedName, string.Empty, codeOrTest);
    }

    //date and name format: 20131021
    public void Anonymize(ref string patientsName, ref string studyUid, ref string seriesUid, ref string studyNewGuid, ref string seriesNewGuid, 
      string forcedFirstChar, string patientAge, string patientDoB, string patientSex, string institutionName, string referringDoc, string studyDateTime, 
      string seriesDateTime, string studyId, string seriesId, string forcedName, string folderPath, string codeOrTest="")
    {
      // On return patientsName, studyUid and seriesUid hold the cvcv, cvcv.cv and cvcv.cv.cv
      // pseudonyms, and studyNewGuid and seriesNewGuid hold the replacement UIDs; the source
      // fields are recorded under the series pseudonym.
      string  cvcv        = "";
      string  cvcvCv      = "";
      string  cvcvCvCv    = "";

      // Without a birth date, one is derived as study year minus age, with age 75 when it doesn't
      // parse. With studyDateTime '20131021' and age '40' this gives '1973' + '1021' = '19731021';
      // with an empty age, '19381021'.
      if (patientDoB == "")
      {
        // A study date shorter than four characters, including empty, falls back to the current
        // year alone, so the derived birth date is just a year.
        if (studyDateTime.Length < 4)
          studyDateTime = DateTime.Today.Year.ToString();

        int studyYear = int.Parse(studyDateTime.Substring(0, 4));
        int age = 75;

        try { age = int.Parse(patientAge); } catch { }

        studyYear -= age;

        patientDoB = studyYear.ToString() + studyDateTime.Substring(4);
      }

      // This concatenation of name, birth date and sex is the key of _dictName2Cvcv.
      string patientName = patientsName + patientDoB + patientSex;


      // SPECIAL CASE : USE THE 10 CHARS OF THE FORCED NAME
      if (forcedName != "" && forcedName.Length == 10)
      {
          cvcv    = forcedName.Substring(0, 4);
          cvcvCv  = forcedName.Substring(0, 7);
          cvcvCvCv = forcedName.Substring(0,10);

          EnsurePatientKeyValueMatching(DictType.Name2Cvcv, patientName, ref cvcv);
          EnsureStudyKeyValueMatching(DictType.StudyUid2CvcvCv, studyUid, ref cvcvCv);
          EnsureSeriesKeyValueMatching(DictType.SeriesUid2CvcvCvCv, seriesUid, ref cvcvCvCv);
          _isNewState = true;
      }
      else
      {
          // Patient pseudonym: reuse the stored one; else, if seriesUid is already a known series
          // pseudonym, take its first four characters; else use a four-character forced name or
          // generate one.
          if (_dictName2Cvcv.ContainsKey(patientName))
          {
              cvcv = _dictName2Cvcv[patientName];
          }
          else if (_dictSeriesUid2CvcvCvCv.ContainsValue(seriesUid))
          {
              cvcv = seriesUid.Substring(0, 4);
          }
          else
          {
              if (forcedName != "" && forcedName.Length == 4)
              {
                  cvcv = forcedName;
              }
              else
              {
                  // Hashes the key, and on a clash appends a random letter from 'a' to 'w' (97
                  // plus a value in [0,1) times 23, truncated) and hashes again until the result
                  // is unused.
                  string saltedString = string.Copy(patientName);
                  Random rand = new Random();
                  do
                  {
                      cvcv = String2Cvcv(saltedString);
                      saltedString += ((char)(rand.NextDouble() * (120 - 97) + 97)).ToString();

                      // A forced first character replaces the first letter, and codeOrTest, when
                      // not empty, replaces the second; the uniqueness check applies to the
                      // altered value.
                      if (forcedFirstChar != null)
                          cvcv = forcedFirstChar[0] + (codeOrTest == "" ? cvcv[1].ToString() : codeOrTest) + cvcv[2] + cvcv[3];

                  } while (_dictName2Cvcv.ContainsValue(cvcv));
              }

              if (!_dictName2Cvcv.ContainsKey(patientName))
              {
                  _dictName2Cvcv.Add(patientName, cvcv);
                  _isNewState = true;
              }
          }

          // A stored study pseudonym whose prefix differs from the current cvcv is dropped along
          // with its replacement UID, so the next block allocates one under the current patient.
          if (_dictStudyUid2CvcvCv.ContainsKey(studyUid))
          {
              cvcvCv = _dictStudyUid2CvcvCv[studyUid];
              // When hashing, two series can end up in a different study incident on their prefix
              if (cvcvCv.Substring(0, 4) != cvcv)
              {
                  _dictStudyUid2CvcvCv.Remove(studyUid);
                  _dictStudyUid2NewGuid.Remove(studyUid);
              }
          }

          // Study pseudonym: reuse it, or take the first seven characters of an already-anonymized
          // series UID without recording them, or allocate cvcv + '.' + the first unused
          // Number2Cv(k) from k=0, i.e. 'ba', 'be', 'bi', and so on.
          if (_dictStudyUid2CvcvCv.ContainsKey(studyUid))
          {
              cvcvCv = _dictStudyUid2CvcvCv[studyUid];
          }
          else if (_dictSeriesUid2CvcvCvCv.ContainsValue(seriesUid))
          {
              cvcvCv = seriesUid.Substring(0, 7);
          }
          else
          {
              uint k = 0;
              do
              {
                  cvcvCv = cvcv + "." + Number2Cv(k);
                  k++;
              } while (_dictStudyUid2CvcvCv.ContainsValue(cvcvCv));

              _dictStudyUid2CvcvCv.Add(studyUid, cvcvCv);
              _isNewState = true;
          }

          // Same prefix check for the series: its first four characters must equal the patient
          // pseudonym.
          if (_dictSeriesUid2CvcvCvCv.ContainsKey(seriesUid))
          {
              cvcvCvCv = _dictSeriesUid2CvcvCvCv[seriesUid];
              // ensure Series is part of the correct dataset with equal name preffix
              if (cvcvCvCv.Substring(0, 4) != cvcv)
              {
                  _dictSeriesUid2CvcvCvCv.Remove(seriesUid);
                  _dictSeriesUid2NewGuid.Remove(seriesUid);
              }
          }

          // Series pseudonym: reuse it or allocate cvcvCv + '.' + the first unused Number2Cv(k);
          // unlike the study step, there is no branch for an already-anonymized input.
          if (_dictSeriesUid2CvcvCvCv.ContainsKey(seriesUid))
          {
              cvcvCvCv = _dictSeriesUid2CvcvCvCv[seriesUid];
          }
          else
          {
              uint k = 0;
              do
              {
                  cvcvCvCv = cvcvCv + "." + Number2Cv(k);
                  k++;
              } while (_dictSeriesUid2CvcvCvCv.ContainsValue(cvcvCvCv));

              _dictSeriesUid2CvcvCvCv.Add(seriesUid, cvcvCvCv);
              _isNewState = true;
          }

      }

      // Replacement UIDs are resolved after both branches, keyed by the UIDs as passed in.
      AnonymizeUidToNewGuid(DictType.StudyUid2NewGuid, studyUid, ref studyNewGuid);
      AnonymizeUidToNewGuid(DictType.SeriesUid2NewGuid, seriesUid, ref seriesNewGuid);
      // Recreated if null before it is written.
      if (_dictCvcvCvCv2LongSrc == null)
          _dictCvcvCvCv2LongSrc = new Dictionary<string, string[]>();
      // A later call for the same series pseudonym overwrites the earlier source fields;
      // patientDoB here is the derived value when none was given.
      if (_dictCvcvCvCv2LongSrc.ContainsKey(cvcvCvCv))
          _dictCvcvCvCv2LongSrc.Remove(cvcvCvCv);
      _dictCvcvCvCv2LongSrc.Add(cvcvCvCv, new string[] { patientsName, patientDoB, patientSex, institutionName, referringDoc, 
        seriesDateTime, studyDateTime, studyId, seriesId, folderPath });

      // zee return
      patientsName    = cvcv;
      // The ref arguments are overwritten only at the end, so every lookup above used the original
      // values.
      studyUid        = cvcvCv;
      seriesUid       = cvcvCvCv;
    }

    /// <summary>
    /// True when Anonymize has recorded source fields under this series pseudonym.
    /// </summary>
    public bool IsAnonymizedCaseInDatabase(string CvcvCvCv)
    {
        return _dictCvcvCvCv2LongSrc.ContainsKey(CvcvCvCv);
    }


    /// <summary>
    /// Removes all mappings under a pseudonym prefix, cut to at most 4, 7 and 10 characters. 'bado'
    /// gives 'bado' at all three levels, removing the patient and every study and series starting
    /// with it; 'bado.fe.ki' matches series 'bado.fe.ki', studies starting 'bado.fe' and names
    /// starting 'bado'. Replacement UIDs and source fields go with their entries.
    /// </summary>
    public void DeleteName(string nameToDelete)
    {
      string cvcv   = nameToDelete.Substring(0, MathUtils.Min(nameToDelete.Length,  4));
      string cvcvCv   = nameToDelete.Substring(0, MathUtils.Min(nameToDelete.Length,  7));
      string cvcvCvCv = nameToDelete.Substring(0, MathUtils.Min(nameToDelete.Length, 10));

      // Keys are collected first and removed after the loop, since a Dictionary cannot change
      // during enumeration; series go first because their values are needed to drop the
      // source-field entries.
      List<string> toDel = new List<string>();
      foreach (KeyValuePair<string, string> kvp in _dictSeriesUid2CvcvCvCv)
        if (kvp.Value.StartsWith(cvcvCvCv))
          toDel.Add(kvp.Key);
      foreach (string key in toDel)
      {
        _dictCvcvCvCv2LongSrc.Remove(_dictSeriesUid2CvcvCvCv[key]);
        _dictSeriesUid2CvcvCvCv.Remove(key);
        _dictSeriesUid2NewGuid.Remove(key);
      }

      toDel.Clear();
      foreach (KeyValuePair<string, string> kvp in _dictStudyUid2CvcvCv)
        if (kvp.Value.StartsWith(cvcvCv))
          toDel.Add(kvp.Key);
      foreach (string key in toDel)
      {
        _dictStudyUid2CvcvCv.Remove(key);
        _dictStudyUid2NewGuid.Remove(key);
      }

      toDel.Clear();
      foreach (KeyValuePair<string, string> kvp in _dictName2Cvcv)
        if (kvp.Value.StartsWith(cvcv))
          toDel.Add(kvp.Key);
      foreach (string key in toDel)
        _dictName2Cvcv.Remove(key);
      _isNewState = true;
    }

    /// <summary>
    /// Series-only form of DeleteName: removes series whose pseudonym starts with the first ten
    /// characters or fewer, with their replacement UIDs and source fields, and leaves studies and
    /// patients in place.
    /// </summary>
    public void DeleteSeries(string nameToDelete)
    {
      string cvcvCvCv = nameToDelete.Substring(0, MathUtils.Min(nameToDelete.Length, 10));

      List<string> toDel = new List<string>();
      foreach (KeyValuePair<string, string> kvp in _dictSeriesUid2CvcvCvCv)
        if (kvp.Value.StartsWith(cvcvCvCv))
          toDel.Add(kvp.Key);
      foreach (string key in toDel)
      {
        _dictCvcvCvCv2LongSrc.Remove(_dictSeriesUid2CvcvCvCv[key]);
        _dictSeriesUid2CvcvCvCv.Remove(key);
        _dictSeriesUid2NewGuid.Remove(key);
      }
      _isNewState = true;
    }

    /// <summary>
    /// Joins the stored source fields with ', ' after each, so the text ends in ', '; an unknown
    /// key yields a 'not found' message rather than an exception.
    /// </summary>
    public string SeriesInfo(string seriesId)
    {
        if (_dictCvcvCvCv2LongSrc.ContainsKey(seriesId))
        {
            string info = "";
            foreach (string s in _dictCvcvCvCv2LongSrc[seriesId])
                info += s + ", ";
            return info;
        }
        else
            return "not found in dict: " + seriesId;
    }

    /// <summary>
    /// Deterministic cvcv for a string: the first four bytes of the MD5 of its UTF-8 bytes, read as
    /// a uint in machine byte order, modulo 19*6*19*6 = 12996, then spelled by Number2Cvcv. Equal
    /// strings always give equal names; different strings can collide, which Anonymize handles by
    /// salting.
    /// </summary>
    string String2Cvcv(string s)
    {
      uint consoLen = (uint)_consonants.Length;
      uint vowelLen = (uint)_vowels.Length;

      uint baseLen = consoLen * vowelLen * consoLen * vowelLen;

      uint index = BitConverter.ToUInt32(System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(s)), 0) % baseLen;
      return Number2Cvcv(index);
    }

    /// <summary>
    /// Two-letter consonant-vowel code with the vowel as the low digit: k=0 'ba', k=1 'be', k=6
    /// 'da', k=7 'de'. Only k below 114 (19*6) gives distinct codes; larger k repeats earlier
    /// codes, since the remaining quotient is dropped.
    /// </summary>
    string Number2Cv(uint k)
    {
      uint consoLen = (uint)_consonants.Length;
      uint vowelLen = (uint)_vowels.Length;

      uint v = k % vowelLen; string s  = _vowels[(int)v].ToString(); k -= v; k /= vowelLen;
      uint c = k % consoLen; s = _consonants[(int)c] + s;            k -= c; k /= consoLen;

      return s;
    }

    /// <summary>
    /// Four-letter code in mixed radix with the last letter as the lowest digit, reading vowel,
    /// consonant, vowel, consonant from right to left: k=0 gives 'baba' and k=6 gives 'bada'.
    /// Values from 0 to 12995 map one-to-one.
    /// </summary>
    string Number2Cvcv(uint k)
    {
      uint consoLen = (uint)_consonants.Length;
      uint vowelLen = (uint)_vowels.Length;

      uint v = k % vowelLen; string s  = _vowels[(int)v].ToString(); k -= v; k /= vowelLen;
      uint c = k % consoLen; s = _consonants[(int)c] + s;            k -= c; k /= consoLen;
      v = k % vowelLen;      s = _vowels[(int)v]+ s;                 k -= v; k /= vowelLen;
      c = k % consoLen;      s = _consonants[(int)c] + s;            k -= c; k /= consoLen;

      return s;
    }

    /// <summary>
    /// Inverse of Number2Cvcv by Horner's rule, alternating consonant and vowel alphabets from the
    /// first character: 'bada' has digits b=0, a=0, d=1, a=0, giving ((0*6+0)*19+1)*6+0 = 6.
    /// </summary>
    uint Cvcv2Number(string s)
    {
      uint index = 0;

      String labels = _consonants;

      for (int i = 0; i < s.Length; i++)
      {
        index *= (uint)labels.Length;
        index += (uint)labels.IndexOf(s[i]);
        labels = labels == _vowels ? _consonants : _vowels;
      }

      return index;
    }

    /// <summary>
    /// Lists each series pseudonym and its replacement UID, then the study and patient entries
    /// found by cutting the series pseudonym to seven and four characters; each line reads
    /// 'replacement'='original'.
    /// </summary>
    public override string ToString()
    {
      string s = "";
      foreach (KeyValuePair<string, string> kvp in _dictSeriesUid2CvcvCvCv)
      {
        s += "'" + kvp.Value + "'='" + kvp.Key + "'\r\n";
        if (_dictSeriesUid2NewGuid.ContainsKey(kvp.Key))
          s += "'" + _dictSeriesUid2NewGuid[kvp.Key] + "'='" + kvp.Key + "'\r\n";
        // Dropping the final '.cv' turns 'bado.fe.ki' into the study pseudonym 'bado.fe'; this
        // relies on the ten-character layout.
        string cvcvCv = kvp.Value.Substring(0, kvp.Value.Length - 3);

        if (_dictStudyUid2CvcvCv.ContainsValue(cvcvCv))
        {
          foreach (KeyValuePair<string, string> kvpSt in _dictStudyUid2CvcvCv)
          {
            if (kvpSt.Value == cvcvCv)
            {
              s += "'" + kvpSt.Value + "'='" + kvpSt.Key + "'\r\n";
              if (_dictStudyUid2NewGuid.ContainsKey(kvpSt.Key))
                s += "'" + _dictStudyUid2NewGuid[kvpSt.Key] + "'='" + kvpSt.Key + "'\r\n";

              string cvcv = kvpSt.Value.Substring(0, 4);
              if (_dictName2Cvcv.ContainsValue(cvcv))
              {
                foreach (KeyValuePair<string, string> kvpNa in _dictName2Cvcv)
                {
                  if (kvpNa.Value == cvcv)
                  {
                    s += "'" + kvpNa.Value + "'='" + kvpNa.Key + "'\r\n";
                  }
                }
              }
            }
          }
        }
      }
      s = "AnonymizerDictionaryContents:\r\n" + s;
      return s;
    }

    /// <summary>
    /// Writes Anonymizer.csv next to the dictionary file, with one row per series for each study
    /// and patient entry its pseudonym prefixes match; a series with no matching study or patient
    /// produces no row. Each row holds series, study and name fields followed by the stored source
    /// fields.
    /// </summary>
    public void ToCsv()
    {
      List<string> list_s = new List<string>();   

      foreach(KeyValuePair<string, string> kvp in _dictSeriesUid2CvcvCvCv)
      {
        string seriesLine = kvp.Key + "," + kvp.Value + ",";
        if (_dictSeriesUid2NewGuid.ContainsKey(kvp.Key))
            seriesLine += _dictSeriesUid2NewGuid[kvp.Key];    

        string cvcvCv     = kvp.Value.Substring(0, kvp.Value.Length - 3);

        if (_dictStudyUid2CvcvCv.ContainsValue(cvcvCv))
        {
          foreach (KeyValuePair<string, string> kvpSt in _dictStudyUid2CvcvCv)
          {
            if (kvpSt.Value == cvcvCv)
            {
              string studyLine = kvpSt.Key + "," + kvpSt.Value + ",";
              if (_dictStudyUid2NewGuid.ContainsKey(kvpSt.Key))
                  studyLine += _dictStudyUid2NewGuid[kvpSt.Key];

              string cvcv     = kvpSt.Value.Substring(0, 4);
              if (_dictName2Cvcv.ContainsValue(cvcv))
              {
                foreach (KeyValuePair<string, string> kvpNa in _dictName2Cvcv)
                {
                  if (kvpNa.Value == cvcv)
                  {
                    string nameLine = kvpNa.Key + "," + kvpNa.Value;

                    string srcInfo = "";
                    if (_dictCvcvCvCv2LongSrc.ContainsKey(kvp.Value))
                    {
                        foreach (string s in _dictCvcvCvCv2LongSrc[kvp.Value])
                            srcInfo += ", " + s;
                    }

                    // Row pieces are joined by ', ' while the fields inside each piece use ',';
                    // srcInfo supplies its own leading ', '.
                    list_s.Add(seriesLine + ", " + studyLine + ", " + nameLine + srcInfo);
                  }
                }
              }
            }
          }
        }
      }
      // Add header
      list_s.Add("seriesIdOrig, seriesIdCvcv, seriesNewGuid, studyIDOrig, studyIDCvcv, studyNewGuid, nameKey, nameCvcv, patientsName, patientDoB, " + 
        "patientSex, institutionName, referringDoc, seriesDateTime, studyDateTime, studyId, seriesId, folderPath");

      // The header was appended last, so reversing puts it first and lists the rows in reverse
      // enumeration order.
      string[] s_array = list_s.ToArray();
      Array.Reverse(s_array);

      // AnonymizerCsvFilePath is null when the directory doesn't exist, and File.WriteAllLines
      // then throws ArgumentNullException.
      File.WriteAllLines(AnonymizerCsvFilePath, s_array);

    }

    /// <summary>
    /// Writes only when something changed since the last save. The file holds '&lt;Anonymizer&gt;',
    /// '&lt;Dictionary dt=Base64&gt;', the Base64 lines and then the two closing lines;
    /// DictionariesDeSerialize depends on this line layout and on the six dictionaries keeping this
    /// order.
    /// </summary>
    public void DictionariesSerialize()
    {
      if (!_isNewState)
        return;

      BinaryFormatter bFormatter = new BinaryFormatter();

      MemoryStream ms = new MemoryStream();
      bFormatter.Serialize(ms, _dictName2Cvcv);
      bFormatter.Serialize(ms, _dictStudyUid2CvcvCv);
      bFormatter.Serialize(ms, _dictSeriesUid2CvcvCvCv);
      bFormatter.Serialize(ms, _dictCvcvCvCv2LongSrc);
      bFormatter.Serialize(ms, _dictStudyUid2NewGuid);
      bFormatter.Serialize(ms, _dictSeriesUid2NewGuid);

      MemoryStream msCompressed = new MemoryStream();
      // leaveOpen is true, so closing the zip stream flushes the compressed data without disposing
      // msCompressed; MemoryStream.ToArray still works after Close.
      GZipStream zip = new GZipStream(msCompressed, CompressionMode.Compress, true);
      zip.Write(ms.ToArray(), 0, (int)ms.Length);

      zip.Close();
      ms.Close();
      msCompressed.Close();

      byte[] byteArray = msCompressed.ToArray();


      // InsertLineBreaks breaks the text every 76 characters, and each chunk becomes one file
      // line.
      string text = Convert.ToBase64String(byteArray, Base64FormattingOptions.InsertLineBreaks);
      string[] textArray = text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

      using (StreamWriter sw = new StreamWriter(AnonymizerXmlFilePath))
      {
        sw.WriteLine("<Anonymizer>");
        sw.WriteLine("  <Dictionary dt=Base64>");

        foreach (string s in textArray)
          sw.WriteLine(s.Trim());

        sw.WriteLine("  </Dictionary>");
        sw.WriteLine("</Anonymizer>");
      }

      // Cleared only after the file was written, so an exception during the write leaves the flag
      // set.
      _isNewState = false;
    }

    /// <summary>
    /// Loads the dictionaries from AnonymizerXmlFilePath on the first call and returns the same
    /// instance afterwards; later changes to the path are not reloaded here.
    /// </summary>
    static public Anonymizer TheInstance()
    {
      if (TheInstance_ano == null) TheInstance_ano = DictionariesDeSerialize();
      return TheInstance_ano;
    }

    static public string AnonymizerXmlFilePath
    {
        get { return _AnonymizerXmlFilePath; }
        set { _AnonymizerXmlFilePath = value; }
    }

    /// <summary>
    /// Anonymizer.csv in the dictionary file's directory, or null if that directory doesn't exist.
    /// A bare file name yields an empty directory and so 'Anonymizer.csv' relative to the working
    /// directory.
    /// </summary>
    static public string AnonymizerCsvFilePath
    {
        get
        {
            string directory = Path.GetDirectoryName(Anonymizer.AnonymizerXmlFilePath);
            string csvFilePath = null;
            if (directory == "" || Directory.Exists(directory))
            {
                csvFilePath = Path.Combine(Path.GetDirectoryName(Anonymizer.AnonymizerXmlFilePath), "Anonymizer.csv");
            }
            return csvFilePath;
        }
    }

    public bool IsAnonymizerXmlFileAvailable { get { return File.Exists(AnonymizerXmlFilePath); }}

    // The dictionary file holds string dictionaries alone, so no other type is read back from it.
    sealed class DictionariesBinder : SerializationBinder
    {
      /// <summary>
      /// Accepts only the dictionary types written by DictionariesSerialize, their key-value pairs
      /// and the default string comparer they carry.
      /// </summary>
      static readonly Type[] _allowed = { typeof(Dictionary<string, string>), typeof(Dictionary<string, string[]>),
        typeof(KeyValuePair<string, string>), typeof(KeyValuePair<string, string[]>), EqualityComparer<string>.Default.GetType() };

      /// <summary>
      /// Resolves the recorded type name and throws SerializationException for anything not listed,
      /// including names that don't resolve (null is not in the list), which aborts Deserialize.
      /// </summary>
      public override Type BindToType(string assemblyName, string typeName)
      {
        Type type = Type.GetType(typeName + ", " + assemblyName);
        if (Array.IndexOf(_allowed, type) < 0)
          throw new SerializationException("Not a type of the anonymizer dictionaries: " + typeName);
        return type;
      }
    }

    /// <summary>
    /// Builds an instance from the dictionary file. A missing file, or a file of only the four
    /// wrapper lines, gives empty dictionaries; otherwise the lines between the wrappers are
    /// joined, Base64-decoded, gunzipped and read back in the order DictionariesSerialize wrote
    /// them. The result keeps _isNewState true from the constructor.
    /// </summary>
    static private Anonymizer DictionariesDeSerialize()
    {
      Anonymizer ano = new Anonymizer();
      List<string> list_s = new List<string>();    
        
        // If ressource is not available, empty the anonymizer
        if (!File.Exists(AnonymizerXmlFilePath))
      {
            Log.Warning("Cannot load 'Zalvevex.WIF.Resources.Anonymizer.xml' from DLL, using fresh anonymizer instead");

            ano._dictName2Cvcv = new Dictionary<string, string>();
            ano._dictStudyUid2CvcvCv = new Dictionary<string, string>();
            ano._dictSeriesUid2CvcvCvCv = new Dictionary<string, string>();
            ano._dictCvcvCvCv2LongSrc = new Dictionary<string, string[]>();
            ano._dictStudyUid2NewGuid = new Dictionary<string, string>();
            ano._dictSeriesUid2NewGuid = new Dictionary<string, string>();
        }

        else
      {

            using (StreamReader sr = new StreamReader(AnonymizerXmlFilePath))
            {
                string tempS;
                do
                {
                    tempS = sr.ReadLine();
                    if (tempS != null)
                        list_s.Add(tempS);
                } while (tempS != null);
            }

            if (list_s.Count == 4)
            {
                Log.Warning("'Zalvevex.WIF.Resources.Anonymizer.xml' is empty, using fresh anonymizer instead");

                ano._dictName2Cvcv = new Dictionary<string, string>();
                ano._dictStudyUid2CvcvCv = new Dictionary<string, string>();
                ano._dictSeriesUid2CvcvCvCv = new Dictionary<string, string>();
                ano._dictCvcvCvCv2LongSrc = new Dictionary<string, string[]>();
                ano._dictStudyUid2NewGuid = new Dictionary<string, string>();
                ano._dictSeriesUid2NewGuid = new Dictionary<string, string>();
            }
            else
            {
                StringBuilder content = new StringBuilder("");
                // Indexes 2 through Count-3 skip the two opening and two closing wrapper lines.
                for (int i = 2; i <= list_s.Count - 3; i++)
                {
                    content.Append(list_s[i]);
                }

                byte[] bytes = Convert.FromBase64String(content.ToString());




                BinaryFormatter bFormatter = new BinaryFormatter { Binder = new DictionariesBinder() };

                MemoryStream msCompressed = new MemoryStream(bytes);
                GZipStream unZip = new GZipStream(msCompressed, CompressionMode.Decompress);

                ano._dictName2Cvcv = (Dictionary<string, string>)bFormatter.Deserialize(unZip);
                ano._dictStudyUid2CvcvCv = (Dictionary<string, string>)bFormatter.Deserialize(unZip);
                ano._dictSeriesUid2CvcvCvCv = (Dictionary<string, string>)bFormatter.Deserialize(unZip);
                ano._dictCvcvCvCv2LongSrc = (Dictionary<string, string[]>)bFormatter.Deserialize(unZip);
                // If reading the two replacement-UID dictionaries throws SerializationException,
                // they keep the empty dictionaries from the constructor.
                try
                {
                    ano._dictStudyUid2NewGuid = (Dictionary<string, string>)bFormatter.Deserialize(unZip);
                    ano._dictSeriesUid2NewGuid = (Dictionary<string, string>)bFormatter.Deserialize(unZip);
                }
                catch (SerializationException)
                {
                }
                unZip.Close();
                msCompressed.Close();

            }
        }
        

        return ano;
    }

    #region Test

    /// <summary>
    /// Exercises the shared instance: computes a hash-based name and its number, then anonymizes
    /// six cases, five with forced first letter 'p' and the last three with inputs already shaped
    /// like pseudonyms. It saves to the configured dictionary file, reloads into a second instance,
    /// logs both and writes the CSV. Any exception is logged and returns false, and the saved file
    /// and shared instance keep the test entries.
    /// </summary>
    public static bool Test()
    {
      try
      {
        Anonymizer ano = Anonymizer.TheInstance();

        string s = "Test";
        string cvcv = ano.String2Cvcv(s);
        uint k = ano.Cvcv2Number(cvcv);

        string pn = "John Doe";
        string su = "1.234.56789";
        string se = "1.234.5678A";
        string gu = null; string gs = null;
        // Empty birth date and study date make the derived birth date the current year minus 75.
        ano.Anonymize(ref pn, ref su, ref se, ref gu, ref gs, null, "", "", "", "", "", "", "", "", "", "","");

        pn = "Adam";
        su = "1.234.5678B";
        se = "1.234.5678C";
        ano.Anonymize(ref pn, ref su, ref se, ref gu, ref gs, "p", "", "", "", "", "", "", "", "", "", "", "");

        pn = "Eve";
        su = "1.234.5678D";
        se = "1.234.5678E";
        ano.Anonymize(ref pn, ref su, ref se, ref gu, ref gs, "p", "", "", "", "", "", "", "", "", "", "", "");

        pn = "budo";
        su = "budo.ba";
        se = "budo.ba.ba";
        ano.Anonymize(ref pn, ref su, ref se, ref gu, ref gs, "p", "", "", "", "", "", "", "", "", "", "", "");

        pn = "povy";
        su = "povy.ba";
        se = "povy.ba.ba";
        ano.Anonymize(ref pn, ref su, ref se, ref gu, ref gs, "p", "", "", "", "", "", "", "", "", "", "", "");

        pn = "poxe";
        su = "poxe.ba";
        se = "poxe.ba.ba";
        ano.Anonymize(ref pn, ref su, ref se, ref gu, ref gs, "p", "", "", "", "", "", "", "", "", "", "", "");


        ano.DictionariesSerialize();

        Log.Info(ano.ToString());
        Anonymizer ano2 = Zalvevex.WIF.Anonymizer.DictionariesDeSerialize();
        Log.Info(ano2.ToString());

        ano2.ToCsv();

      }
      catch (Exception ex)
      {
        Log.Warning("Anonymizer test failed.");
        Log.Warning(ex.Message);
        return false;
      }
      return true;
    }
    #endregion Test
  }
}
