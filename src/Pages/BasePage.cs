/*
 * Empty ContentPage subclass that adds no members, so pages derived from it behave as plain
 * ContentPages.
 */
using Microsoft.Maui.Controls;

namespace QuaroVio.Pages
{
    public class BasePage : ContentPage
    {


    }
}
