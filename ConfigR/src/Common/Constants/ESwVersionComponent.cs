/*
 * Indexes the software version components CC, UI and RF as 0, 1 and 2.
 */
namespace ConfigR.Common.Constants
{
    public enum ESwVersionComponent
    {
        CC = 0,
        UI = 1,
        RF = 2
    }
}
