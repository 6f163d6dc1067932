/*
 * Plain data record holding a data-source version, review links and an application list.
 */
using System.Collections.Generic;

public class ForParentsData
{
	public int dataSourceVersion;

	public ReviewLinks reviewLinks;

	public List<ApplicationData> apps;
}
