// Заглушка загрузчика BepInEx: базовый класс плагина и его атрибут, больше ничего.
// Загрузчик здесь не работает: хост сам добавляет плагин на GameObject.
using System;
using UnityEngine;

namespace BepInEx
{
    public class BaseUnityPlugin : MonoBehaviour
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
        }
    }
}
