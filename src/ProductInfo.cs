/*
 * Holds one product for JsonUtility: the private fields carry SerializeField, so they are what
 * gets read and written, not the properties, and their names are the JSON keys, as in
 * {"id":"p1","price":6,"coins":60}.
 */
using UnityEngine;

[System.Serializable]
public class ProductInfo
{
    /// <summary>
    /// Renaming a field changes its JSON key, so a product list that still uses the old key leaves
    /// the field at null or 0.
    /// </summary>
    [SerializeField]
    private string id;
    [SerializeField]
    private int price;
    [SerializeField]
    private int coins;
    [SerializeField]
    private string localPrice;

    public string Id
    {
        get
        {
            return id;
        }

        set
        {
            id = value;
        }
    }

    public int Price
    {
        get
        {
            return price;
        }

        set
        {
            price = value;
        }
    }

    public int Coins
    {
        get
        {
            return coins;
        }

        set
        {
            coins = value;
        }
    }

    public string LocalPrice
    {
        get
        {
            return localPrice;
        }

        set
        {
            localPrice = value;
        }
    }
}
