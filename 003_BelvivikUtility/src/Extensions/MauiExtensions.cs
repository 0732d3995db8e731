/*
 * Walks up an element's Parent chain recursively and returns the nearest ancestor Page, or null at
 * the root; the element itself is never returned, even when it is a Page.
 */
using System;
using Microsoft.Maui.Controls;


namespace Belvivik.Utility.Extensions;

public static class MauiExtensions
{
    public static Page? FindParentPage(this Element element)
    {
        if (element is null)
        {
            throw new ArgumentNullException(nameof(element));
        }
        if (element.Parent == null)
        {
            return null;
        }

        return element.Parent is Page page ? page : element.Parent.FindParentPage();
    }
}
