/*
 * Assembly attributes. ThemeInfo tells WPF that the generic theme, themes/generic.baml, lies in
 * this assembly.
 */
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
