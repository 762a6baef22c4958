Stand-in for the save that the Flash Player writes for the web site's game.
tracom_v1 web save
