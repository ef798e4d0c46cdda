/*
 * Serializable product list data; each product's description list is indexed by the current
 * language index when shown.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class Products
{
	public string title;
	public List<string> description;
	public string logoURL;
	public string iconURL;
	public string linkProduct;
	public string linkDiscoverProduct;
}

[Serializable]
public class ProductsList
{
	public List<Products> products = new List<Products>();
}
