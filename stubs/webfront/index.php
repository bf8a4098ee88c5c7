<?php
/*
 * Stand-in for the web configurator front end (the PHP pages the configuration server of
 * 001_solvaZa/src/manHTTP hands to php-cgi). The real front end is not part of this code: this
 * one page only shows what the server hands it: the method, the query string (on GET the
 * server puts ManRequest.getRequest's "varJson=<bundle>" there), the varJson bundle decoded,
 * and the body of a POST (what ManRequest.postRequest returned). It also prints them on the
 * server's console (stderr).
 */
$method = isset($_SERVER['REQUEST_METHOD']) ? $_SERVER['REQUEST_METHOD'] : '';
$query = isset($_SERVER['QUERY_STRING']) ? $_SERVER['QUERY_STRING'] : '';
$body = ($method == 'POST') ? file_get_contents('php://input') : '';
$json = '';
$p = strpos($query, 'varJson=');
if ($p !== false) {
    $json = substr($query, $p + 8);
    $dec = json_decode($json);
    if ($dec !== null) {
        $json = json_encode($dec, JSON_PRETTY_PRINT | JSON_UNESCAPED_SLASHES | JSON_UNESCAPED_UNICODE);
    }
}
file_put_contents('php://stderr', "webfront: $method query=$query body=$body\n");
?>
<html>
<head><title>solvaZa web front end stand-in</title></head>
<body>
<h3>method</h3><pre id="method"><?php echo htmlspecialchars($method, ENT_NOQUOTES); ?></pre>
<h3>query</h3><pre id="query"><?php echo htmlspecialchars($query, ENT_NOQUOTES); ?></pre>
<h3>varJson</h3><pre id="varJson"><?php echo htmlspecialchars($json, ENT_NOQUOTES); ?></pre>
<h3>body</h3><pre id="body"><?php echo htmlspecialchars($body, ENT_NOQUOTES); ?></pre>
</body>
</html>
