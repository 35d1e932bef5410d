/*
 * Lists eleven folder kinds, from Contacts to Videos, as enum values.
 */
namespace OblaTo.Classes
{
    public enum KnownFolder
    {
        Contacts,
        Desktop,
        Documents,
        Downloads,
        Favorites,
        Links,
        Music,
        Pictures,
        SavedGames,
        SavedSearches,
        Videos
    }
}
