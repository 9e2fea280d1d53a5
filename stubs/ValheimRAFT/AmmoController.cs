// Stand-in for ValheimRAFT (another mod): its cannon's ammo listener.
using System;
using UnityEngine;

namespace ValheimVehicles.SharedScripts
{
    public class AmmoController : MonoBehaviour
    {
        readonly Container m_ammoContainer;
        public int m_ammo;

        public AmmoController(Container ammoContainer)
        {
            m_ammoContainer = ammoContainer;
            ammoContainer.GetInventory().m_onChanged += OnContainerChanged;
        }

        // Recounts the ammo held in the cannon's container.
        public void OnContainerChanged()
        {
            // As the engine raises on a destroyed object.
            if (this == null) throw new NullReferenceException("The AmmoController has been destroyed.");
            m_ammo = 0;
            foreach (var item in m_ammoContainer.GetInventory().GetAllItems())
                m_ammo += item.m_stack;
        }
    }
}
