/*
 * Language choices where Default is 0, so unset values select it.
 */
namespace BeldaRel.Core {
  public enum LanguageTypes {

    Default = 0,

    English,
    French,
    Italian,
    German,
    Spanish,
    Polish,
    Portuguese,
    Japanese,
    Korean,
    ChineseSimplified,
    ChineseTraditional,
    Russian

  }
}
